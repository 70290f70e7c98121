/*
 * Defines the contract that barcode reader implementations share: a reader can be enabled,
 * disabled and asked to scan, and it reports decoded text through BarcodeRead and its ScannerState
 * changes through StateChanged.
 */
using System;

namespace veldeTia.NewClient.Devices.BarcodeReader
{
	public class BarcodeReadEventArgs : EventArgs
	{
		public BarcodeReadEventArgs(string data) {
			Data = data;
		}

		public string Data { get; }
	}

	public class ReaderStateChangedEventArgs : EventArgs
	{
		public ScannerState NewState { get; }

		public ReaderStateChangedEventArgs(ScannerState newState) {
			NewState = newState;
		}
	}

	public interface IBarcodeReader : IDisposable
	{
		public void Enable();

		void Disable();

		public event EventHandler<BarcodeReadEventArgs> BarcodeRead;

		public event EventHandler<ReaderStateChangedEventArgs> StateChanged;

		void StartScan();

		/// <summary>
		/// True when the UI should offer a manual scan button; the camera reader returns true and
		/// the Honeywell reader false.
		/// </summary>
		public bool ShowScanButton { get; }
		public ScannerState State { get; }

		public string DebugInfo { get; }
	}

	public enum ScannerState
	{
		Disconnected,
		Connecting,
		Idle,
		WaitingForTrigger,
		Scanning,
		Disabled,
		Error,
	}
}
