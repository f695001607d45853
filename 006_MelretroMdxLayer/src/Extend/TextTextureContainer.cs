/*
 * Pairs a text texture with its measured text size; disposing it disposes only the texture.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using DIRECT3D = Microsoft.DirectX.Direct3D;

    public sealed class TextTextureContainer : IDisposable
    {
        public void Dispose()
        {
            this.Value.Dispose();
        }

        public DIRECT3D.Texture Value { get; private set; }
        public System.Drawing.Size Size { get; private set; }

        public TextTextureContainer(DIRECT3D.Texture value, System.Drawing.Size size)
        {
            this.Value = value;
            this.Size = size;
        }
    }
}
