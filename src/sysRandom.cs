/*
 * Gives each instance its own reproducible random sequence on top of Unity's single shared
 * generator. Each call writes the instance seed into UnityEngine.Random.seed, draws once, and,
 * unless Fixation is set, stores the value read back from Random.seed so the next call continues
 * the sequence. New instances take their seeds from a static chain kept in m_GlobalSeed. The
 * nested Xor128 is a separate xorshift generator whose four-word state lives in its Seed object
 * and never touches Unity's generator.
 */
using System;
using UnityEngine;

public class sysRandom
{
    /// <summary>
    /// Head of the static seed chain; each read of newSeed draws from it and advances it, so one
    /// globalSeed value fixes the seeds of all instances created after it.
    /// </summary>
    private static int m_GlobalSeed = 0;
    /// <summary>
    /// When true, Range does not store the advanced seed, so repeated calls with the same bounds
    /// return the same value.
    /// </summary>
    public bool Fixation { get; set; } // 乱数の固定

    public sysRandom()
    {
        Fixation = false;
        SetSeed(sysRandom.newSeed);
    }

    int m_Seed;

    public void Duplicate(sysRandom rand)
    {
        // Takes a new seed drawn from rand rather than copying rand's seed, so rand advances
        // (unless fixed) and the two sequences differ.
        m_Seed = rand.Range(int.MinValue, int.MaxValue);
    }

    public void SetSeed(int seed)
    {
        m_Seed = seed;
    }

    public int GetSeed()
    {
        return m_Seed;
    }

    public int Range(int min, int max)
    {
        // Overwrites Unity's shared generator state; code that calls UnityEngine.Random directly
        // afterwards continues from this instance's state.
        UnityEngine.Random.seed = m_Seed;

        int ranNum = UnityEngine.Random.Range(min, max);
        if (Fixation == false)
            m_Seed = UnityEngine.Random.seed;

        return ranNum;
    }

    public float Range(float min, float max)
    {
        UnityEngine.Random.seed = m_Seed;

        float ranNum = UnityEngine.Random.Range(min, max);
        if (Fixation == false)
            m_Seed = UnityEngine.Random.seed;

        return ranNum;
    }

    // static
    public static int globalSeed { get { return m_GlobalSeed; } set { m_GlobalSeed = value; } }
    public static int newSeed
    {
        get
        {
            UnityEngine.Random.seed = m_GlobalSeed;
            int   seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            m_GlobalSeed = UnityEngine.Random.seed;

            return seed;
        }
    }

    public class Xor128
    {
        private Seed m_Seed;
        private uint m_T;

        public Xor128()
        {
            m_Seed = new Seed(521288629, 123456789, 88675123, 362436069);
        }

        public Xor128(Seed _seed)
        {
            m_Seed = _seed;
        }

        public uint Get()
        {
            // One xorshift step: the words shift down one place and the new w mixes the old w with
            // the old x.
            m_T = m_Seed.x ^ (m_Seed.x << 11);
            m_Seed.x = m_Seed.y;
            m_Seed.y = m_Seed.z;
            m_Seed.z = m_Seed.w;
            m_Seed.w = m_Seed.w ^ (m_Seed.w >> 19) ^ (m_T ^ (m_T >> 8));

            return m_Seed.w;
        }

        public int Range(int min, int max)
        {
            uint myRand = Get();

            // The uint value is reduced modulo the width, giving a value from min up to but not
            // including max; for min 5, max 15 and Get() 27, 27 % 10 = 7 gives 12.
            return (int)(min + myRand % (max - min));
        }

        public class Seed
        {
            public uint x;
            public uint y;
            public uint z;
            public uint w;

            public Seed(uint _x, uint _y, uint _z, uint _w)
            {
                x = _x;
                y = _y;
                z = _z;
                w = _w;
            }
        }
    }
}
