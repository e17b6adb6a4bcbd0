// The menu's and the levels' background: the texture, rippled with fStep and brightened by fLightning.
sampler TextureSampler : register(s0);

float fStep;
float fLightning;

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0, float4 color : COLOR0) : COLOR0
{
    texCoord.x += sin(texCoord.y * 12.0 + fStep * 6.0) * 0.005;
    return tex2D(TextureSampler, texCoord) * color + float4(fLightning, fLightning, fLightning, 0);
}

technique Cubist
{
    pass Pass0
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
