/*
 * Caches one texture per distinct text string, drawn in white in the dictionary's font, and frees
 * them all along with the font on Dispose. The first lookup of a string measures it, sizes a
 * bitmap to powers of two, draws the text at the top left and creates the texture from it; later
 * lookups return the cached entry.
 */
namespace Melretro.MdxLayer.Extend
{
    using System;
    using System.Collections.Generic;
    using DIRECT3D = Microsoft.DirectX.Direct3D;

    public sealed class TextTextureDictionary : IDisposable
    {
        public TextTextureDictionary(DIRECT3D.Device device, System.Drawing.FontFamily fontFamily, int emSize)
        {
            this.deviceRef = device;
            this.font = new System.Drawing.Font(fontFamily, emSize);
            this.dictionary = new System.Collections.Generic.Dictionary<string, TextTextureContainer>();
        }
        public void Dispose()
        {
            foreach(System.Collections.Generic.KeyValuePair<string, TextTextureContainer> v in this.dictionary)
            {
                v.Value.Dispose();
            }
            this.font.Dispose();
        }
        public TextTextureContainer GetValue(String key)
        {
            if (this.dictionary.ContainsKey(key)) { return this.dictionary[key]; }
            System.Drawing.Size textSize = System.Windows.Forms.TextRenderer.MeasureText(key, this.font);
            int textureWidth = 1, textureHeight = 1;
            // Each side doubles from 1 until it reaches the text size, so text measuring 70 by 18
            // gives a 128 by 32 texture.
            for (; textureWidth < textSize.Width; textureWidth <<= 1) { }
            for (; textureHeight < textSize.Height; textureHeight <<= 1) { }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(textureWidth, textureHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            System.Windows.Forms.TextRenderer.DrawText(g, key, this.font, System.Drawing.Point.Empty, System.Drawing.Color.White, System.Windows.Forms.TextFormatFlags.NoPrefix);
            DIRECT3D.Texture texture = new DIRECT3D.Texture(this.deviceRef, bitmap, 0, DIRECT3D.Pool.Managed);
            g.Dispose();
            bitmap.Dispose();
            // The stored size is the measured text size, not the texture size, so the text covers
            // only part of the texture.
            TextTextureContainer container = new TextTextureContainer(texture, textSize);
            this.dictionary.Add(key, container);
            return container;
        }

        private readonly DIRECT3D.Device deviceRef;
        private readonly System.Drawing.Font font;
        private readonly Dictionary<string, TextTextureContainer> dictionary;
    }
}
