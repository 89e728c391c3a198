// LightBeam が作る円すいのメッシュに付ける、光の筋のシェーダー。
// 加算で重ね、深度は書かず、表も裏も描く。
// 外から見たときは縁と先ほど薄い筋、カメラが光の中にいるとき (_CameraInside = 1) は
// 視線が光の中を通る長さに応じたもやになる。床や壁と接する所は深度テクスチャでぼかす。
Shader "Custom/VolumetricBeam"
{
    Properties
    {
        _Color ("Color", Color) = (1, 1, 1, 1)
        _Intensity ("Intensity", Float) = 0.3
        _LengthFalloff ("Length Falloff", Float) = 1.5
        _EdgeSharpness ("Edge Sharpness", Float) = 2
        _Softness ("Softness", Float) = 2
        _CosHalf ("Cos Half Angle", Float) = 0.9
        _SinHalf ("Sin Half Angle", Float) = 0.4
        _Range ("Range", Float) = 10
        _InsideDensity ("Inside Density", Float) = 1
        _CameraInside ("Camera Inside", Float) = 0
    }

    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" "IgnoreProjector" = "True" }
        Blend One One
        ZWrite Off
        // 手前の物との前後は深度テクスチャで見る (中から見たもやを、物の手前まで描くため)
        ZTest Always
        Cull Off

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            float4 _Color;
            float _Intensity;
            float _LengthFalloff;
            float _EdgeSharpness;
            float _Softness;
            float _CosHalf;
            float _SinHalf;
            float _Range;
            float _InsideDensity;
            float _CameraInside;
            UNITY_DECLARE_DEPTH_TEXTURE(_CameraDepthTexture);

            struct appdata
            {
                float4 vertex : POSITION;
                float2 uv : TEXCOORD0;
            };

            struct v2f
            {
                float4 pos : SV_POSITION;
                float3 local : TEXCOORD0;   // ライトから見た位置 (+z が光の向き)
                float3 toCamera : TEXCOORD1; // この点からカメラへ (ローカル)
                float4 screen : TEXCOORD2;  // z は視点からの奥行き
                float cap : TEXCOORD3;      // 0 : 側面、1 : キャップ
            };

            v2f vert(appdata v)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(v.vertex);
                o.local = v.vertex.xyz;
                o.toCamera = ObjSpaceViewDir(v.vertex);
                o.screen = ComputeScreenPos(o.pos);
                COMPUTE_EYEDEPTH(o.screen.z);
                o.cap = v.uv.x;
                return o;
            }

            fixed4 frag(v2f i) : SV_Target
            {
                // 先へ行くほど薄くする
                float along = saturate(length(i.local) / _Range);
                float lengthFade = pow(1 - along, _LengthFalloff);

                // この点より手前にある物までの奥行き
                float sceneZ = LinearEyeDepth(SAMPLE_DEPTH_TEXTURE_PROJ(_CameraDepthTexture, UNITY_PROJ_COORD(i.screen)));
                float fragZ = i.screen.z;

                // 外から: 円すいの面の向きと視線が揃う所ほど濃く、縁 (面を横から見る所) ほど薄い
                float2 radial = i.local.xy / max(length(i.local.xy), 1e-5);
                float3 normal = normalize(float3(radial * _CosHalf, -_SinHalf));
                float facing = abs(dot(normal, normalize(i.toCamera)));
                float edgeFade = pow(facing, _EdgeSharpness);
                // 床や壁と接する所でぼかす。0 なら物の手前だけを硬く描く
                float soft = _Softness > 0 ? saturate(_Softness * (sceneZ - fragZ)) : step(fragZ, sceneZ);
                float outside = (1 - i.cap) * edgeFade * soft;

                // 中から: 視線が光の中を通る長さ (出口か、手前の物まで) に応じたもや
                float through = length(i.toCamera) * min(1, sceneZ / max(fragZ, 1e-5));
                float inside = saturate(_InsideDensity * through);

                float amount = lerp(outside, inside, _CameraInside) * lengthFade;
                return fixed4(_Color.rgb * _Intensity * amount, 1);
            }
            ENDCG
        }
    }
}
