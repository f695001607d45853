/*
 * Checks BgmPlayer switching between two tracks with no fade, with a fade-out and with a
 * cross-fade, and checks the rate-to-decibel mapping used for volumes. Each test builds its own
 * sound device and loads the same silent wav twice, so the two buffers differ only by their index,
 * and the player starts track 0 at a base rate of 0.5. Fades are counted in Update calls, so the
 * number passed with each change is a frame count. Volumes are compared through ToDecibelVolume
 * rather than as raw values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX.DirectSound;
using Xunit;

namespace Melretro.Tests
{
    public class SoundTests
    {
        /// <summary>A short silent 8-bit mono PCM .wav.</summary>
        internal static byte[] Wav()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // The RIFF size is 36 header bytes plus 64 data bytes.
            w.Write("RIFF".ToCharArray()); w.Write(36 + 64); w.Write("WAVEfmt ".ToCharArray());
            // A 16-byte fmt chunk follows: format 1 (PCM), one channel, 8000 samples and 8000
            // bytes per second, block align 1 and 8 bits per sample; 64 zero samples come after
            // it.
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data".ToCharArray()); w.Write(64); w.Write(new byte[64]);
            return stream.ToArray();
        }

        static BgmPlayer player(out List<SecondaryBuffer> tracks)
        {
            Device sound = MdxSound.NewSoundDevice(null);
            string path = Path.Combine(Path.GetTempPath(), "melretro-test.wav");
            File.WriteAllBytes(path, Wav());
            // Both tracks come from the same file, so the only thing that tells them apart is
            // their index in the list.
            tracks = new List<SecondaryBuffer> { MdxSound.LoadSecondaryBuffer(sound, path, null), MdxSound.LoadSecondaryBuffer(sound, path, null) };
            BgmPlayer bgm = new BgmPlayer(tracks, 0.5f);
            // Track 0 starts at once with no fade, so every test begins with one track already
            // playing.
            bgm.ChangeAndStartBgm(0, BgmPlayer.FadingType.Normal, 0);
            return bgm;
        }

        [Fact]
        public void NormalChangeSwitchesAtOnce()
        {
            List<SecondaryBuffer> tracks;
            BgmPlayer bgm = player(out tracks);
            // A Normal change stops the old track and starts the new one at the base volume within
            // the same call.
            bgm.ChangeAndStartBgm(1, BgmPlayer.FadingType.Normal, 0);
            Assert.False(tracks[0].Status.Playing);
            Assert.True(tracks[1].Status.Playing);
            Assert.Equal(MdxSound.ToDecibelVolume(0.5f), tracks[1].Volume);
        }

        [Fact]
        public void FadeOutStartsNewTrackAfterOldFades()
        {
            List<SecondaryBuffer> tracks;
            BgmPlayer bgm = player(out tracks);
            // With a four-frame fade, after two updates track 0 is at half of 0.5, and track 1 has
            // not started yet.
            bgm.ChangeAndStartBgm(1, BgmPlayer.FadingType.FadeOut, 4);
            bgm.Update();
            bgm.Update();
            Assert.Equal(MdxSound.ToDecibelVolume(0.25f), tracks[0].Volume);
            Assert.False(tracks[1].Status.Playing);
            // After the fourth update the old track has stopped, and the new one starts at the
            // full base volume.
            bgm.Update();
            bgm.Update();
            Assert.False(tracks[0].Status.Playing);
            Assert.True(tracks[1].Status.Playing);
            Assert.Equal(MdxSound.ToDecibelVolume(0.5f), tracks[1].Volume);

            // A change before the fade ends stops the track still fading out.
            bgm.ChangeAndStartBgm(0, BgmPlayer.FadingType.FadeOut, 4);
            bgm.Update();
            // The target stays track 0 and only the fade type changes, yet track 1 is stopped at
            // once.
            bgm.ChangeAndStartBgm(0, BgmPlayer.FadingType.Normal, 0);
            Assert.False(tracks[1].Status.Playing);
            Assert.True(tracks[0].Status.Playing);
        }

        [Fact]
        public void CrossFadeMeetsHalfwayAndStopFreezesIt()
        {
            List<SecondaryBuffer> tracks;
            BgmPlayer bgm = player(out tracks);
            // A cross-fade starts the new track straight away, so both tracks play together.
            bgm.ChangeAndStartBgm(1, BgmPlayer.FadingType.CrossFade, 4);
            Assert.True(tracks[0].Status.Playing && tracks[1].Status.Playing);
            bgm.Update();
            bgm.Update();
            // At two of four frames the old track has dropped to 0.25 and the new one has risen to
            // 0.25.
            Assert.Equal(MdxSound.ToDecibelVolume(0.25f), tracks[0].Volume);
            Assert.Equal(MdxSound.ToDecibelVolume(0.25f), tracks[1].Volume);
            // StopBgm stops the new track and freezes the fade, so updates made while stopped
            // leave its volume at 0.25.
            bgm.StopBgm();
            bgm.Update();
            bgm.Update();
            Assert.False(tracks[1].Status.Playing);
            Assert.Equal(MdxSound.ToDecibelVolume(0.25f), tracks[1].Volume);
            // PlayBgm resumes the fade where it stopped: two more updates finish it, stopping
            // track 0 and bringing track 1 to 0.5.
            bgm.PlayBgm();
            bgm.Update();
            bgm.Update();
            Assert.False(tracks[0].Status.Playing);
            Assert.Equal(MdxSound.ToDecibelVolume(0.5f), tracks[1].Volume);
        }

        [Fact]
        public void ToDecibelVolumeMapsRates()
        {
            // Volume is in hundredths of a decibel: 100·20·log10(0.5) ≈ −602; rates of 1 or more
            // give 0, and a rate of 0 gives the floor of −10000.
            Assert.Equal(-602, MdxSound.ToDecibelVolume(0.5f));
            Assert.Equal(0, MdxSound.ToDecibelVolume(1));
            Assert.Equal(0, MdxSound.ToDecibelVolume(2));
            Assert.Equal(-10000, MdxSound.ToDecibelVolume(0));
        }
    }
}
