/*
 * Holds a fixed table of test devices, each pairing a DeviceKind with a serial string, plus fixed
 * test credentials and a request id that each instance builds once from the clock.
 */
using System;

namespace Automation
{
	public class TestDevices
	{
		public struct DeviceEntry
		{
			public DeviceKind Kind;

			public string Serial;
		}

		public enum DeviceKind
		{
			None = 0,
			First = 1,
			Second = 2,
			Third = 3,
			Fourth = 4
		}

		/// <summary>
		/// The first entry sets no Kind, so it takes the default None.
		/// </summary>
		public static readonly DeviceEntry[] Devices = new DeviceEntry[]
		{
			new DeviceEntry
			{
				Serial = "0280408142201297"
			},
			new DeviceEntry
			{
				Kind = DeviceKind.First,
				Serial = "HT041PL12766"
			},
			new DeviceEntry
			{
				Kind = DeviceKind.Second,
				Serial = "0146B00002017008"
			},
			new DeviceEntry
			{
				Kind = DeviceKind.Third,
				Serial = "4df1ba312a345f47"
			},
			new DeviceEntry
			{
				Kind = DeviceKind.Fourth,
				Serial = "SH0BMRT04900"
			}
		};

		private string m_RequestId;

		public string GetEmail()
		{
			return "tester@mail.example";
		}

		public string GetPassword()
		{
			return "<password>";
		}

		public string GetRequestId()
		{
			if (string.IsNullOrEmpty(m_RequestId))
			{
				m_RequestId = DateTime.UtcNow.Ticks.ToString();
				// Keeps the last ten digits of the UTC tick count, so a count ending in 0001234567
				// gives "RC_0001234567". The id is cached and reused for the lifetime of this
				// instance.
				m_RequestId = "RC_" + m_RequestId.Substring(m_RequestId.Length - 10);
			}
			return m_RequestId;
		}

		public virtual string GetDeviceOverride()
		{
			return null;
		}

		public virtual void Reset()
		{
		}
	}
}
