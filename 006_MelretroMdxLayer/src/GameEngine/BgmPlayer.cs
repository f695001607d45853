using System.Collections.Generic;
using Melretro.MdxLayer;
using Microsoft.DirectX.DirectSound;

namespace Melretro.MdxLayer.GameEngine
{
	/// <summary>
	/// BGM再生管理用クラスです。
	/// </summary>
	public sealed class BgmPlayer
	{
		/// <summary>
		/// 変化元と変化先の音の折り合わせ方を指定する列挙型です。
		/// </summary>
		public enum FadingType
		{
			/// <summary>
			/// 前回・新規を無視して新規の値を常に使う。
			/// </summary>
			Normal = 0,
			/// <summary>
			/// 前回から新規へ変化した場合にフェードアウトする。
			/// </summary>
			FadeOut = 1,
			/// <summary>
			/// 前回から新規へ変化した場合、クロスフェードを行う。
			/// </summary>
			CrossFade = 2,
		}
		/// <summary>
		/// SecondaryBufferのリストです。
		/// </summary>
		public List<SecondaryBuffer> SbList { get; set; }
		/// <summary>
		/// ボリュームの最大値に対する倍率を取得設定します。0～1で範囲外を指定できないようになっています。
		/// </summary>
		public float VolumeRate
		{
			get { return vr; }
			// Values are clamped into 0 to 1, so callers may pass out-of-range rates.
			set { vr = value < 0 ? 0 : (value < 1 ? value : 1); }
		}
		private float vr;
		private int prevTrack;
		private int currentTrack;
		private FadingType fadingMode;
		private int fadingTime;
		private int fadingCounter;
		private bool stopFlag;
		/// <summary>
		/// newを行い、このクラスを初期化します。
		/// </summary>
		public BgmPlayer() : this(null, 1f) { }
		/// <summary>
		/// newを行い、このクラスを初期化します。
		/// </summary>
		/// <param name="sbList">音データのリストを指定します。</param>
		/// <param name="volumeRate">ボリュームの最大値に対する倍率を指定します。</param>
		public BgmPlayer(List<SecondaryBuffer> sbList, float volumeRate)
		{
			this.SbList = sbList;
			VolumeRate = volumeRate;
		}
		/// <summary>
		/// 指定したSecondaryBufferを再生します。
		/// </summary>
		/// <param name="trackNumber">トラック番号を指定します。</param>
		/// <param name="fadingType">前回から新規へ変化した場合の折り合わせ方を指定します。</param>
		/// <param name="fadingTime">フェードの継続時間を変数単位で指定します。</param>
		public void ChangeAndStartBgm(int trackNumber, FadingType fadingType, int fadingTime)
		{
			// A track still fading out from an unfinished change is stopped before it is forgotten.
			if (fadingMode != FadingType.Normal) SbList[prevTrack].Stop();
			// currentTrack starts at 0, so the first change treats track 0 as the previous track.
			prevTrack = currentTrack;
			currentTrack = trackNumber;
			fadingMode = fadingType;
			// フェード初期化
			this.fadingTime = fadingTime;
			fadingCounter = 0;
			switch (fadingMode)
			{
				case FadingType.Normal:
					// Normal switches at once: the old track stops and the new one starts at full
					// rate.
					SbList[prevTrack].Stop();
					SbList[currentTrack].Volume = MdxSound.ToDecibelVolume(VolumeRate);
					MdxSound.RestartSound(SbList[currentTrack]);
					break;
				case FadingType.FadeOut:
					// フェードアウトはUpdateで処理します。
					break;
				case FadingType.CrossFade:
					// The new track starts at the fade-in value, silent at counter 0.
					SbList[currentTrack].Volume = MdxSound.ToDecibelVolume(fadeinValue);
					MdxSound.RestartSound(SbList[currentTrack]);
					break;
			}
		}
		/// <summary>
		/// 再生を停止して、再開するまで毎回呼び出しに無視を行います。
		/// </summary>
		public void StopBgm()
		{
			SbList[currentTrack].Stop();
			// A fade in progress also stops the track fading out; PlayBgm resumes it.
			if (fadingMode != FadingType.Normal) SbList[prevTrack].Stop();
			stopFlag = true;
		}
		/// <summary>
		/// 再生を開始して、それを停止するまで毎回呼び出しに無視を行います。
		/// </summary>
		public void PlayBgm()
		{
			SbList[currentTrack].Play(0, BufferPlayFlags.Default);
			if (fadingMode != FadingType.Normal) SbList[prevTrack].Play(0, BufferPlayFlags.Default);
			stopFlag = false;
		}
		/// <summary>
		/// 毎フレーム呼び出し、フェードなどの処理を行います。
		/// </summary>
		public void Update()
		{
			// While stopped the fade counter is frozen, so a fade resumes where it paused.
			if (stopFlag) return;
			// カウンタを進める
			if (fadingCounter < fadingTime)
			{ fadingCounter++; }
			// フェード中ならばそれに連動して音量を制御する。
			switch (fadingMode)
			{
				case FadingType.Normal:
					break;
				case FadingType.FadeOut:
					// Example: fadingTime 60 with VolumeRate 1 gives 0.5 at counter 30, about -602
					// dB.
					SbList[prevTrack].Volume = MdxSound.ToDecibelVolume(fadeoutValue);
					// The new track starts only after the old one reaches zero, so fade-out plays
					// the two one after the other.
					if (fadeoutValue <= 0)
					{
						SbList[prevTrack].Stop();
						SbList[currentTrack].Volume = MdxSound.ToDecibelVolume(VolumeRate);
						MdxSound.RestartSound(SbList[currentTrack]);
						fadingMode = FadingType.Normal;
					}
					break;
				case FadingType.CrossFade:
					SbList[prevTrack].Volume = MdxSound.ToDecibelVolume(fadeoutValue);
					SbList[currentTrack].Volume = MdxSound.ToDecibelVolume(fadeinValue);
					// クロスフェードを終えたら後始末を行う
					if (fadeoutValue <= 0)
					{
						SbList[prevTrack].Stop();
						SbList[currentTrack].Volume = MdxSound.ToDecibelVolume(VolumeRate);
						fadingMode = FadingType.Normal;
					}
					break;
			}
		}

		/// <summary>
		/// 1～0でフェードアウトが行われている進行度を返します。
		/// </summary>
		private float fadeoutValue
		{
			get
			{
				// A fadingTime of 0 divides to infinity or NaN; the clamp turns infinity into 1
				// and NaN into 1, so the fade ends on the first Update.
				float progress = (float)fadingCounter / fadingTime;
				progress = progress < 0 ? 0 : (progress < 1 ? progress : 1);
				return (1 - progress) * VolumeRate;
			}
		}
		/// <summary>
		/// 0～1でフェードインが行われている進行度を返します。
		/// </summary>
		private float fadeinValue
		{
			get
			{
				float progress = (float)fadingCounter / fadingTime;
				progress = progress < 0 ? 0 : (progress < 1 ? progress : 1);
				return progress * VolumeRate;
			}
		}
	}
}
