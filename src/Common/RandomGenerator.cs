/*
 * Generates pseudo-random numbers from five 32-bit words: Get weights the last four outputs, adds
 * a carry and shifts the history, and the other methods scale or reduce its result.
 */
namespace Common {
public class RandomGenerator {
	long[] state = new long[5];

	public RandomGenerator() {
		Seed(0);
	}

	public RandomGenerator(int seed) {
		Seed(seed);
	}

	public uint Get() {
		// Each word is below 2^32, so the sum fits in a long, and its high half becomes the next
		// carry.
		long value = state[ 3 ] * 2111111111L + state[ 2 ] * 1492L + state[ 1 ] * 1776L + state[ 0 ] * 5115L + state[ 4 ];
		state[ 4 ] = (value >> 32) & 4294967295L;
		state[ 3 ] = state[ 2 ];
		state[ 2 ] = state[ 1 ];
		state[ 1 ] = state[ 0 ];
		state[ 0 ] = value & 4294967295L;
		return ( uint )state[ 0 ];
	}

	public double NextDouble() {
		double value = Get();
		value /= 4294967295.0;
		return value;
	}

	public float NextFloat() {
		float value = Get();
		value /= 4294967295.0f+1f;
		return value;
	}

	public int Range(int max) {
		uint value = Get() % ( uint )max;
		return ( int )value;
	}

	/// <summary>
	/// The result lies in [min, max), so Range(3, 7) calls Range(4) and yields 3 to 6.
	/// </summary>
	public int Range(int min, int max) {
		int value = Range(max-min);
		return value+min;
	}

	void Seed(int seed) {
		uint value = ( uint )seed;
		for (int i = 0; i < 5; i++) {
			value = ( value*29943829u )-1u;
			state[ i ] = value;
		}
		for (int i = 0; i < 19; i++) {
			Get();
		}
	}
}
}
