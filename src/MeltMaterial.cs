/*
 * Makes chosen material slots see-through or opaque without editing the material assets. SetMelt
 * passes each target to Apply. Apply checks the renderer, slot and _Color property, then writes a
 * _Color whose alpha is meltAlpha or normalAlpha into that renderer's property block for that
 * slot. Only alpha changes; the RGB comes from the shared material.
 */
using UnityEngine;

// 透明 / 不透明を切り替える
public class MeltMaterial : MonoBehaviour
{
    [System.Serializable]
    public class Target
    {
        [Tooltip("対象のメッシュ (SkinnedMeshRenderer / MeshRenderer)")]
        public Renderer renderer;
        [Tooltip("対象のマテリアル番号 (Renderer の Materials の並び順)")]
        public int materialIndex;
    }

    [Tooltip("透明にする対象。複数指定できる")]
    public Target[] targets;
    [Tooltip("透明にするときのアルファ")]
    [Range(0f, 1f)] public float meltAlpha;
    [Tooltip("元に戻すときのアルファ")]
    [Range(0f, 1f)] public float normalAlpha = 1f;

    const string ColorProperty = "_Color";

    MaterialPropertyBlock block;

    /// <summary>
    /// 対象すべてを透明 / 不透明に切り替える
    /// （マテリアル本体は変えず、対象の Renderer の見た目だけを変える）
    /// </summary>
    public void SetMelt(bool melt)
    {
        if (targets == null) return;

        foreach (var target in targets)
        {
            Apply(target, melt);
        }
    }

    // 対象ひとつに透明 / 不透明を適用する
    void Apply(Target target, bool melt)
    {
        if (target == null || target.renderer == null) return;

        var materials = target.renderer.sharedMaterials;
        // A slot index outside the renderer's material list is skipped without any message.
        if (target.materialIndex < 0 || target.materialIndex >= materials.Length) return;

        var material = materials[target.materialIndex];
        if (material == null || !material.HasProperty(ColorProperty)) return;

        // One block is reused for all targets. GetPropertyBlock replaces its contents with the
        // current slot's values each time, so no values carry over from one target to the next.
        if (block == null) block = new MaterialPropertyBlock();

        // マテリアル本体を壊さないよう、MaterialPropertyBlock で色を上書きする
        target.renderer.GetPropertyBlock(block, target.materialIndex);

        // The colour is read from the shared material, not from the block, so RGB always matches
        // the asset. Only alpha differs.
        var color = material.GetColor(ColorProperty);
        color.a = melt ? meltAlpha : normalAlpha;
        block.SetColor(ColorProperty, color);

        target.renderer.SetPropertyBlock(block, target.materialIndex);
    }
}
