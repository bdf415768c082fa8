using System;
using System.Numerics;
using System.Security.Cryptography;
using Support;

namespace D
{
	/// <summary>
	/// An unsigned big integer, a part of an RSA key.
	/// </summary>
	public class KeyBlob
	{
		internal readonly BigInteger Value;

		public KeyBlob(byte[] bigEndian)
		{
			Value = new BigInteger(bigEndian, true, true);
		}

		public KeyBlob(string digits, int radix)
		{
			foreach (char digit in digits.ToLowerInvariant())
			{
				Value = Value * radix + "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(digit);
			}
		}
	}

	/// <summary>
	/// The RSA public-key operation: a block raised to the exponent modulo the modulus.
	/// </summary>
	public class SignatureVerifier
	{
		private readonly BigInteger exponent;
		private readonly BigInteger modulus;

		public SignatureVerifier(KeyBlob exponent, KeyBlob modulus, bool forEncryption)
		{
			this.exponent = exponent.Value;
			this.modulus = modulus.Value;
		}

		public int GetOutputBlockSize()
		{
			return ((int)modulus.GetBitLength() - 1) / 8;
		}

		/// <summary>
		/// Reads the input from inOff to its end as a big-endian number and writes the result's
		/// big-endian bytes, without leading zeros, from outOff on; the rest of the block is zero.
		/// </summary>
		public void ProcessBlock(byte[] input, int inOff, byte[] output, int outOff)
		{
			BigInteger value = new BigInteger(new ReadOnlySpan<byte>(input, inOff, input.Length - inOff), true, true);
			byte[] result = BigInteger.ModPow(value, exponent, modulus).ToByteArray(true, true);
			int size = GetOutputBlockSize();
			int length = Math.Min(size, result.Length);
			Array.Clear(output, outOff, size);
			Array.Copy(result, result.Length - length, output, outOff, length);
		}
	}

	public class DigestHasher
	{
		public byte[] ComputeHash(byte[] data)
		{
			return SHA1.HashData(data);
		}
	}

	/// <summary>
	/// Encodes the stored prefs by XOR with the key, from a position in the key; the same call
	/// decodes them.
	/// </summary>
	internal class PrefsObfuscator
	{
		private readonly byte[] key;

		public PrefsObfuscator(byte[] key)
		{
			this.key = key;
		}

		public byte[] Obfuscate(byte[] data, int keyOffset)
		{
			byte[] result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				result[i] = (byte)(data[i] ^ key[(i + keyOffset) % key.Length]);
			}
			return result;
		}

		public byte[] Deobfuscate(byte[] data, int keyOffset)
		{
			return Obfuscate(data, keyOffset);
		}
	}

	/// <summary>
	/// Calls once, on the first Update at or after the due time.
	/// </summary>
	internal class CallbackTimer
	{
		private Action callback;
		private double due;

		public void Reset()
		{
			callback = null;
		}

		public void StartDelayedCall(Action action, double seconds)
		{
			callback = action;
			due = PlatformHelper.GetTime() + seconds;
		}

		public void Update()
		{
			if (callback != null && PlatformHelper.GetTime() >= due)
			{
				Action action = callback;
				callback = null;
				action();
			}
		}
	}
}
