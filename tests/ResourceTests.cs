/*
 * Checks that the texture and sound loaders read a loose file when one exists and otherwise fall
 * back to a ResourceManager. A 4×4 bitmap and the silent wav from SoundTests are written into an
 * assets.resources file and also as loose files in a temp folder, and each kind is then loaded
 * both ways. Resources are stored without an extension, while lookups use names such as
 * packedImage.bmp, so the lookup is expected to drop the extension. Loading a packed name without
 * a manager must throw.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Xunit;

namespace Melretro.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void LoadersReadFileElseResourceManager()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melretro-resources");
            Directory.CreateDirectory(dir);
            byte[] bmp;
            using (Bitmap image = new Bitmap(4, 4))
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Bmp);
                bmp = stream.ToArray();
            }
            byte[] wav = SoundTests.Wav();
            // The image goes in as a byte array and the sound as a stream, so both kinds of
            // resource pass through GetStreamFromManager.
            using (ResourceWriter writer = new ResourceWriter(Path.Combine(dir, "assets.resources")))
            {
                writer.AddResource("packedImage", bmp);
                writer.AddResource("packedSound", new MemoryStream(wav));
            }
            string looseImage = Path.Combine(dir, "looseImage.bmp");
            string looseSound = Path.Combine(dir, "looseSound.wav");
            File.WriteAllBytes(looseImage, bmp);
            File.WriteAllBytes(looseSound, wav);
            // The base name assets, together with the folder, points the manager at the file
            // written above.
            ResourceManager manager = ResourceManager.CreateFileBasedResourceManager("assets", dir, null);

            // A byte-array resource comes back as a MemoryStream holding the same bytes.
            Assert.Equal(bmp, ((MemoryStream)CommonUtilities.GetStreamFromManager("packedImage.bmp", manager)).ToArray());
            MemoryStream sound = new MemoryStream();
            // A stream resource is only known to be a Stream, so it is copied out before the bytes
            // are compared.
            CommonUtilities.GetStreamFromManager("packedSound.wav", manager).CopyTo(sound);
            Assert.Equal(wav, sound.ToArray());

            using (MdxEngine engine = new MdxEngine())
            {
                Assert.NotNull(MdxGraph.LoadTexture(engine.Graph, "packedImage.bmp", manager));
                Assert.NotNull(MdxGraph.LoadTexture(engine.Graph, looseImage, manager));
                Assert.NotNull(MdxSound.LoadSecondaryBuffer(engine.Sound, "packedSound.wav", manager));
                Assert.NotNull(MdxSound.LoadSecondaryBuffer(engine.Sound, looseSound, manager));
                // Without a manager, and with no file of that name on disk, the packed names
                // cannot be found.
                Assert.ThrowsAny<Exception>(() => MdxGraph.LoadTexture(engine.Graph, "packedImage.bmp", null));
                Assert.ThrowsAny<Exception>(() => MdxSound.LoadSecondaryBuffer(engine.Sound, "packedSound.wav", null));
            }
        }
    }
}
