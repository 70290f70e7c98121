// Stands in for Honeywell.AIDC.CrossPlatform, the SDK of Honeywell's built-in scanners. The connected
// readers are named in HONEYWELL_READERS (comma-separated; unset: none). The host hands each scan to
// Scan, the data as the reader sends it; every open reader raises BarcodeDataReady with it. A reader
// opened elsewhere (in use by another client) cannot be opened.
namespace Honeywell.AIDC.CrossPlatform
{
	public class BarcodeReaderInfo {
		public BarcodeReaderInfo(string scannerName) {
			ScannerName = scannerName;
		}

		public string ScannerName { get; }
	}

	public class BarcodeDataArgs : EventArgs {
		public BarcodeDataArgs(string data) {
			Data = data;
		}

		public string Data { get; }
	}

	public class SettingKeys {
		public string DataProcessorSymbologyPrefix => nameof(DataProcessorSymbologyPrefix);
		public string Ean13CheckDigitTransmitEnabled => nameof(Ean13CheckDigitTransmitEnabled);
		public string UpcACheckDigitTransmitEnabled => nameof(UpcACheckDigitTransmitEnabled);
		public string Ean8CheckDigitTransmitEnabled => nameof(Ean8CheckDigitTransmitEnabled);
		public string UpcECheckDigitTransmitEnabled => nameof(UpcECheckDigitTransmitEnabled);
		public string UpcATranslateEan13 => nameof(UpcATranslateEan13);
	}

	public class SettingValues {
		public string DataProcessorSymbologyPrefix_AIM => "AIM";
	}

	public class BarcodeReader : IDisposable {
		internal static readonly List<BarcodeReader> Opened = new();

		public BarcodeReader(string scannerName, object context) {
			ScannerName = scannerName;
		}

		public string ScannerName { get; }
		public SettingKeys SettingKeys { get; } = new();
		public SettingValues SettingValues { get; } = new();
		public Dictionary<string, object> Settings { get; } = new();

		public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

		public static Task<IList<BarcodeReaderInfo>> GetConnectedBarcodeReaders(object context) =>
			Task.FromResult<IList<BarcodeReaderInfo>>((Environment.GetEnvironmentVariable("HONEYWELL_READERS") ?? "")
				.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.Select(name => new BarcodeReaderInfo(name)).ToList());

		/// <summary>A reader serves one client at a time: opening one that is open elsewhere fails.</summary>
		public Task OpenAsync() => Task.Run(() => {
			lock (Opened) {
				if (Opened.Any(reader => reader.ScannerName == ScannerName)) {
					throw new InvalidOperationException($"{ScannerName} is in use");
				}
				Opened.Add(this);
			}
		});

		public Task SetAsync(IDictionary<string, object> settings) {
			foreach (var setting in settings) {
				Settings[setting.Key] = setting.Value;
			}
			return Task.CompletedTask;
		}

		public void Dispose() {
			lock (Opened) {
				Opened.Remove(this);
			}
		}

		public static void Scan(string data) {
			lock (Opened) {
				foreach (var reader in Opened.ToList()) {
					reader.BarcodeDataReady?.Invoke(reader, new BarcodeDataArgs(data));
				}
			}
		}
	}
}
