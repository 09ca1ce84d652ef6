/*
 * Wraps a Mersenne Twister seeded once at construction and draws integer, float and clamped
 * Gaussian values from it, counting calls in m_randoms so GetRandoms can report how many draws
 * were made.
 */
using System;

public class Randomizer
{
	// =======================================================================
	// Variables
	// =======================================================================
	private int m_randoms;
	private Meisui.Random.MersenneTwister twister;

	// =======================================================================
	// Constructors/Destructors
	// =======================================================================
	public Randomizer(int seed)
	{
		twister = new Meisui.Random.MersenneTwister((uint)seed);
	}

	// =======================================================================
	// Functions
	// =======================================================================
	public int GaussianRange(float mean, float stdev, int min, int max)
	{
		m_randoms++;
		// Box-Muller transform
		double uniform1 = 1.0 - twister.genrand_real1();
		double uniform2 = 1.0 - twister.genrand_real1();
		double standardNormal = Math.Sqrt(-2.0 * Math.Log(uniform1)) * Math.Sin(2.0 * Math.PI * uniform2);
		double sample = mean + stdev * standardNormal;
		// The cast truncates toward zero and the value is then clamped into [min, max]; e.g. a
		// sample of 7.9 with max 5 gives 5.
		int value = (int)sample;
		return Math.Min(Math.Max(value, min), max);
	}

	public int Range(int from, int to)
	{
		uint next = NextInt();
		// The result lies in [from, to) when to > from; e.g. from 3, to 7 and next 10 give 3 + 10
		// % 4 = 5.
		return from + (int)(next % (to - from));
	}

	public float Range(float from, float to)
	{
		uint next = NextInt();
		double result = from + (to - from) * (next / 4294967295.0);
		return (float)result;
	}

	public uint NextInt()
	{
		m_randoms++;
		return twister.genrand_Int32();
	}

	public int GetRandoms()
	{
		return m_randoms;
	}
}
