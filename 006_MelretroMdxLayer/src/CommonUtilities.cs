/*
 * Wraps the winmm timer functions through P/Invoke and reads an embedded resource as a stream,
 * looking it up by the file name without its extension.
 */
using Microsoft.DirectX.DirectSound;
using System;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Melretro.MdxLayer
{
  public static class CommonUtilities
  {
    [DllImport("winmm.dll")]
    public static extern UInt32 timeGetTime();
    [DllImport("winmm.dll")]
    public static extern UInt32 timeGetDevCaps(ref TimeCaps timeCaps, UInt32 size);
    [DllImport("winmm.dll")]
    public static extern UInt32 timeBeginPeriod(UInt32 uMilliseconds);
    [DllImport("winmm.dll")]
    public static extern UInt32 timeEndPeriod(UInt32 uMilliseconds);

    public static Stream GetStreamFromManager(string filePath, ResourceManager manager)
    {
      string fileName = Path.GetFileNameWithoutExtension(filePath);
      // A name ending in ".wav" (in any letter case) is read with GetStream; any other resource
      // must be stored as a byte array, which is wrapped in a MemoryStream.
      if (Path.GetExtension(filePath).Equals(".wav", StringComparison.OrdinalIgnoreCase))
        return manager.GetStream(fileName);
      return new MemoryStream((byte[])manager.GetObject(fileName));
    }
  }
}
