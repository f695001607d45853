/*
 * Wraps DirectSound: converts a 0..1 volume factor to the hundredths-of-a-decibel value that
 * SecondaryBuffer.Volume expects, rewinds and replays buffers, loads buffers from a file or a
 * resource stream, and creates the output device.
 */
using System;
using Microsoft.DirectX.DirectSound;
using System.IO;
using System.Windows.Forms;

namespace Melretro.MdxLayer
{
	/// <summary>
	/// Microsoft.DirectX.DirectSound.Deviceクラスに関する便利機能を纏めた静的クラスです。
	/// </summary>
	public static class MdxSound
	{
		/// <summary>
		/// ボリュームの倍率をデバイベル単位のボリュームに変換して返します。
		/// このメソッドは音量が100かつ変化率が0ならば計算不能のため、
		/// どのような値がそれらの値を受け取っていた場合でも0以下(減衰なし)はDirectSoundが許す最小値に、
		/// 100以上(デジタルの限界を超える音量)はDirSoundの許す最大値に修正されます。
		/// </summary>
		/// <param name="volumeRate">ボリュームの倍率あるいはボリュームの変化率を指定します。</param>
		/// <returns>デバイベル単位のボリュームが返ります。</returns>
		public static int ToDecibelVolume(float volumeRate)
		{
			// 2000 * log10 is 20 dB per decade in hundredths of a decibel. A factor of 0.5 gives
			// -602 after the int cast truncates, and 0.1 gives -2000. The 0.00001 cutoff meets the
			// -10000 floor exactly, while factors of 1 and above give 0.
			if (volumeRate > 0.00001f)
			{
				if (volumeRate < 1)
				{ return (int)(2000 * Math.Log10(volumeRate)); }
				return 0;
			}
			return -10000;
		}

		/// <summary>
		/// 再生されているかどうか、あるいは演奏が終了かどうかをチェックでき、再生を最初から行います。
		/// </summary>
		/// <param name="secondaryBuffer">バッファクラスのオブジェクトを指定します。</param>
		public static void RestartSound(SecondaryBuffer secondaryBuffer)
		{
			// 再生していたら停止させる。(別スレッドからの再生かもしれないので)
			if (secondaryBuffer.Status.Playing || secondaryBuffer.Status.Terminated)
			{ secondaryBuffer.Stop(); }
			// 再生位置を0(最初から)にする
			secondaryBuffer.SetCurrentPosition(0);
			// 再生する
			secondaryBuffer.Play(0, BufferPlayFlags.Default);
		}

		/// <summary>
		/// ファイルの存在をチェックした上で、ファイルが存在したならばファイルからリソースストリームが存在したならばファイルからセカンダリ・バッファを生成して返します。
		/// </summary>
		/// <param name="device">ファイルを読み込む元になるデバイスを指定します。(存在しない場合は例外が発生し、新規インスタンスを生成するメソッドで使う場合は最後にこのデバイス引数を指定して代用します。)</param>
		/// <param name="filePath">ファイルパスを指定します。</param>
		/// <param name="manager">リソースストリームから新規インスタンスを生成して返す場合の、ResourceManagerを指定します。nullにされたならばリソースストリームからの生成はせずに例外を発生させます。</param>
		/// <returns>セカンダリバッファのオブジェクトが返ります。</returns>
		public static SecondaryBuffer LoadSecondaryBuffer(Device device, string filePath, System.Resources.ResourceManager manager)
		{
			// The resource stream is used only when the path is not an existing file and a manager
			// is given; otherwise the path goes to the SecondaryBuffer file constructor.
			if (!File.Exists(filePath) && manager != null)
			{ return new SecondaryBuffer(CommonUtilities.GetStreamFromManager(filePath, manager), device); }
			else
			{ return new SecondaryBuffer(filePath, device); }
		}

		/// <summary>
		/// SoundDeviceを作成して返します。
		/// </summary>
		/// <param name="focusWindow">アプリケーションのフォーカスがあるコントロールを指定します。(nullを指定することによってフォーカスが合っていない環境でも音が鳴り続けます。)</param>
		/// <returns>作成されたSoundDeviceデバイスが返ります。</returns>
		public static Device NewSoundDevice(Control focusWindow)
		{
			Device output = new Device();
			// A window gets Priority cooperation; null gets Normal and is still passed to
			// SetCooperativeLevel.
			CooperativeLevel coope = focusWindow != null ?
				CooperativeLevel.Priority : CooperativeLevel.Normal;
			output.SetCooperativeLevel(focusWindow, coope);
			return output;
		}
	}
}
