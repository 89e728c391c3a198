/*
 * Checks that a spot light with a LightBeam gets a child beam mesh using the Custom/VolumetricBeam
 * shader. The beam is clipped by a wall, takes the light's colour and intensity, and has a
 * camera-inside flag that follows the main camera. The test also checks that a
 * SurveillanceCamera's view cone is built the same way.
 */
using UnityEngine;
using Xunit;

public class LightBeamTests
{
    [Fact]
    public void SpotLightAndViewConeBuildTheBeamThatStopsAtTheWall()
    {
        Engine.Reset();
        // 手前の面が z = 5 の壁
        GameObject wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 0f, 5.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(20f, 20f, 1f);

        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, 2f);

        GameObject spot = new GameObject("Spot");
        Light light = spot.AddComponent<Light>();
        light.type = LightType.Spot;
        light.spotAngle = 30f;
        light.range = 10f;
        light.color = Color.red;
        light.intensity = 2f;
        LightBeam beam = spot.AddComponent<LightBeam>();
        Engine.Step(1f / 60f);

        MeshRenderer renderer = spot.GetComponentInChildren<MeshRenderer>();
        Material material = renderer.sharedMaterial;
        Assert.Equal("Custom/VolumetricBeam", material.shader.name);
        // The wall's front face is at z 5, so the beam stops there instead of running to the range
        // of 10.
        Assert.Equal(5f, renderer.GetComponent<MeshFilter>().sharedMesh.bounds.max.z, 3);
        Assert.Equal(Color.red, material.GetColor("_Color"));
        Assert.Equal(2f * beam.intensity, material.GetFloat("_Intensity"), 4);
        Assert.Equal(1f, material.GetFloat("_CameraInside"));

        // At (0, 4, 2) the camera is about 63° off the beam axis, outside the 15° half-angle, so
        // the flag drops to 0.
        cam.transform.position = new Vector3(0f, 4f, 2f);
        Engine.Step(1f / 60f);
        Assert.Equal(0f, material.GetFloat("_CameraInside"));

        // 監視カメラの視界も同じシェーダーの筋になる
        SurveillanceCamera watcher = new GameObject("Watcher").AddComponent<SurveillanceCamera>();
        Engine.Step(1f / 60f);
        Material cone = watcher.GetComponentInChildren<MeshRenderer>().sharedMaterial;
        Assert.Equal("Custom/VolumetricBeam", cone.shader.name);
        Assert.Equal(watcher.viewConeColor, cone.GetColor("_Color"));
        Assert.Equal(watcher.viewLightIntensity * watcher.beamIntensity, cone.GetFloat("_Intensity"), 4);
    }
}
