using UnityEngine;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Smoke()
    {
        Engine.Reset();
        var rig = Rig.Humanoid();
        var skin = Rig.AddSkin(rig);
        var baked = new Mesh();
        skin.BakeMesh(baked);
        Assert.Equal(skin.sharedMesh.vertices[5], baked.vertices[5]);
        Rig.Bone(rig, HumanBodyBones.Hips).position += Vector3.up;
        skin.BakeMesh(baked);
        Assert.Equal(skin.sharedMesh.vertices[0] + Vector3.up, baked.vertices[0]);
        var clone = Object.Instantiate(rig);
        Assert.Equal("Avatar(Clone)", clone.name);
        Assert.NotNull(Rig.Bone(clone, HumanBodyBones.Head));
        Assert.True(Quaternion.Euler(0, 90, 0) * Vector3.forward == Vector3.right);
        Assert.True(Quaternion.LookRotation(Vector3.right) == Quaternion.Euler(0, 90, 0));
    }
}
