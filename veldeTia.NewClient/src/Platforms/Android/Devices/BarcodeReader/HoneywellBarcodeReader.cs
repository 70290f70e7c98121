/*
 * Wraps every Honeywell reader that reports as connected behind one IBarcodeReader. Init opens
 * each reader, applies the symbology and check digit settings and adds it to the list. It then
 * attaches the data handler to all listed readers and sets State from how many opened. Decoded
 * data from any listed reader is forwarded as BarcodeRead. Enable and Disable add and remove that
 * handler on the listed readers, and Dispose detaches it before disposing each reader.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Honeywell.AIDC.CrossPlatform;
using veldeTia.NewClient.Devices.BarcodeReader;

namespace veldeTia.NewClient.Platforms.Android.Devices.BarcodeReader
{
	class HoneywellBarcodeReader : veldeTia.NewClient.Devices.BarcodeReader.IBarcodeReader
	{
		private readonly object appContext;
		private readonly List<Honeywell.AIDC.CrossPlatform.BarcodeReader> readers = new ();

		public HoneywellBarcodeReader(object appContext) {
			this.appContext = appContext;
			// Connecting holds until Init finishes.
			State = ScannerState.Connecting;
		}

		public async Task Init() {
			try {
				// A reader is added only after opening and setup both succeed. One that throws is
				// neither listed nor disposed, and later readers in the result are not tried.
				var result = await Honeywell.AIDC.CrossPlatform.BarcodeReader.GetConnectedBarcodeReaders(appContext);
				foreach (var readerInfo in result) {
					var reader = new Honeywell.AIDC.CrossPlatform.BarcodeReader(readerInfo.ScannerName, appContext);
					await reader.OpenAsync();
					await Setup(reader);
					readers.Add(reader);
				}
			} catch (Exception) {
				// This value is overwritten below. If some readers opened before the failure, the
				// final state is WaitingForTrigger.
				State = ScannerState.Disconnected;
			}

			// Attaches handlers only to readers in the list, also those opened before a failure;
			// calling Enable before Init does nothing.
			Enable();

			State = readers.Count > 0 ? ScannerState.WaitingForTrigger : ScannerState.Disconnected;
		}

		public string DebugInfo { get; private set; }


		/// <summary>
		/// The AIM prefix makes data arrive as "]" identifier plus text, the same form Convert
		/// builds for the camera. Check digits are sent for EAN-13, EAN-8, UPC-A and UPC-E, and
		/// UPC-A codes are reported in EAN-13 form.
		/// </summary>
		static async Task Setup(Honeywell.AIDC.CrossPlatform.BarcodeReader reader) {
			await reader.SetAsync(
				new Dictionary<string, object> {
					{ reader.SettingKeys.DataProcessorSymbologyPrefix, reader.SettingValues.DataProcessorSymbologyPrefix_AIM },
					{ reader.SettingKeys.Ean13CheckDigitTransmitEnabled, true },
					{ reader.SettingKeys.UpcACheckDigitTransmitEnabled, true },
					{ reader.SettingKeys.Ean8CheckDigitTransmitEnabled, true },
					{ reader.SettingKeys.UpcECheckDigitTransmitEnabled, true },
					{ reader.SettingKeys.UpcATranslateEan13, true },
				});
		}

		private void Reader_BarcodeDataReady(object sender, BarcodeDataArgs e) {
			BarcodeRead?.Invoke(this, new BarcodeReadEventArgs(e.Data));
		}

		public void Dispose() {
			Disable();
			foreach (var reader in readers) {
				reader.Dispose();
			}
		}

		/// <summary>
		/// Each call adds another subscription, so calling Enable twice makes every scan raise
		/// BarcodeRead twice. Disable removes one subscription per call.
		/// </summary>
		public void Enable() {
			foreach (var reader in readers) {
				reader.BarcodeDataReady += Reader_BarcodeDataReady;
			}
		}

		public void Disable() {
			foreach (var reader in readers) {
				reader.BarcodeDataReady -= Reader_BarcodeDataReady;
			}
		}

		public event EventHandler<BarcodeReadEventArgs> BarcodeRead;

		public event EventHandler<ReaderStateChangedEventArgs> StateChanged;

		public void StartScan() {
		}

		public bool ShowScanButton => false;

		public ScannerState State { get; private set; }

	}
}
