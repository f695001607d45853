/*
 * Holds a minimum and a maximum period as unsigned integers.
 */
namespace Melretro.MdxLayer
{
    public struct TimeCaps
    {
        public uint wPeriodMin;
        public uint wPeriodMax;
    }
}
