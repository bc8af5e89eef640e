// Replacement (stand-in) for the outside SFMT random number generator library, which is not
// served here. It is a Mersenne twister (MT19937) of its own writing with the members the suite
// calls: seeding, Next(max) and NextDouble(). The same seed gives the same sequence.

/// <summary>
/// Mersenne twister pseudo-random generator (MT19937).
/// </summary>
public class SFMT
{
    private const int N = 624;
    private const int M = 397;
    private const uint MatrixA = 0x9908b0dfU;
    private const uint UpperMask = 0x80000000U;
    private const uint LowerMask = 0x7fffffffU;

    private readonly uint[] _mt = new uint[N];
    private int _index;

    /// <summary>
    /// Creates a generator with the reference default seed (5489).
    /// </summary>
    public SFMT()
        : this(5489)
    {
    }

    /// <summary>
    /// Creates a generator for the seed.
    /// </summary>
    public SFMT(int seed)
    {
        Init((uint)seed);
    }

    private void Init(uint seed)
    {
        _mt[0] = seed;
        for (int i = 1; i < N; i++)
        {
            _mt[i] = 1812433253U * (_mt[i - 1] ^ (_mt[i - 1] >> 30)) + (uint)i;
        }
        _index = N;
    }

    private void Generate()
    {
        for (int i = 0; i < N; i++)
        {
            uint y = (_mt[i] & UpperMask) | (_mt[(i + 1) % N] & LowerMask);
            uint v = _mt[(i + M) % N] ^ (y >> 1);
            if ((y & 1U) != 0)
                v ^= MatrixA;
            _mt[i] = v;
        }
        _index = 0;
    }

    /// <summary>
    /// Returns the next 32-bit random value.
    /// </summary>
    public uint NextUInt()
    {
        if (_index >= N)
            Generate();
        uint y = _mt[_index++];
        y ^= y >> 11;
        y ^= (y << 7) & 0x9d2c5680U;
        y ^= (y << 15) & 0xefc60000U;
        y ^= y >> 18;
        return y;
    }

    /// <summary>
    /// Returns a random value from 0 up to, not including, max (0 when max is 0).
    /// </summary>
    public uint Next(uint max)
    {
        if (max == 0)
            return 0;
        return (uint)(NextDouble() * max);
    }

    /// <summary>
    /// Returns a random value from 0 up to, not including, 1.
    /// </summary>
    public double NextDouble()
    {
        return NextUInt() * (1.0 / 4294967296.0);
    }
}
