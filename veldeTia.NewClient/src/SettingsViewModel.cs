/*
 * Holds the server and identity settings for the settings page. Values load from Preferences at
 * construction and change through the properties or a scanned "sd2nc" QR code. Each change marks
 * the model dirty, which enables Save. Save writes the values back, signals the app and refreshes
 * the displayed QR code. ReaderDebug describes the current reader and is re-announced whenever
 * that reader changes state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZXing;
using Microsoft.Maui.Storage;
using veldeTia.NewClient.Devices.BarcodeReader;
using System.Linq;

namespace veldeTia.NewClient;

public class SettingsViewModel : INotifyPropertyChanged
{
	private readonly RelayCommand saveCommand;

	private bool _dirty;

	private string server;

	private string identity;

	private string qrCode;

	public SettingsViewModel() {
		var p = Preferences.Default;
		if (p.ContainsKey("Server")) {
			server = p.Get<string>("Server", null);
		}

		if (p.ContainsKey("Identity")) {
			identity = p.Get<string>("Identity", null);
		}

		saveCommand = new RelayCommand(Save, CanSave);
		UpdateQrCode();
		// SetupScanner runs now and again whenever the app sets a reader. Handlers are added on
		// every call and never removed here.
		App.ScannerSet += (_, _) => {
			SetupScanner();
		};
		
		SetupScanner();
	}

	private void SetupScanner() {
		if (App.BarcodeReader == null) {
			return;
		}

		App.BarcodeReader.BarcodeRead += BarcodeReaderOnBarcodeRead;

		App.BarcodeReader.StateChanged += (_, _) => {
			RaisePropertyChanged(nameof(ReaderDebug));
		};
	}

	/// <summary>
	/// For "]Q1sd2nc:srv|dev1" the text after the prefix splits into "srv" and "dev1", which become
	/// Server and Identity on the UI thread. Split always yields at least one element, so Server is
	/// always set. Without a "|" Identity is left alone, and fields after the second are ignored.
	/// Setting either property marks the model dirty.
	/// </summary>
	internal void BarcodeReaderOnBarcodeRead(object sender, BarcodeReadEventArgs e) {
		var prefix = "]Q1sd2nc:";
		if (e.Data.StartsWith(prefix)) {
			var data = e.Data.Substring(prefix.Length).Split('|');
			Application.Current.Dispatcher.Dispatch(() => {
				if (data.Length > 0) {
					Server = data[0];
				}
				if (data.Length > 1) {
					Identity = data[1];
				}
			});
		}
	}

	public ICommand SaveCommand => saveCommand;

	private bool CanSave() {
		return _dirty;
	}

	/// <summary>
	/// Clearing Dirty disables the command again. The QR code is refreshed only here and in the
	/// constructor, so it shows saved values rather than unsaved edits.
	/// </summary>
	private async void Save() {
		var p = Preferences.Default;
		p.Set("Server", Server);
		p.Set("Identity", Identity);
		Dirty = false;
		App.RaiseSettingsChanged();
		UpdateQrCode();
	}

	private void UpdateQrCode() {
		// Produces the text BarcodeReaderOnBarcodeRead expects after a reader's "]Q1" prefix, so
		// scanning this code fills Server and Identity.
		QrCode = $"sd2nc:{Server}|{Identity}";
	}

	public string ReaderDebug {
		get {
			var sc = App.BarcodeReader;
			var sb = new System.Text.StringBuilder();
			sb.AppendLine($"Reader is {sc?.GetType()}");
			if (sc != null) {
				sb.AppendLine(sc.State.ToString());
				sb.Append(sc.DebugInfo);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Only the command is notified here; no PropertyChanged is raised for Dirty.
	/// </summary>
	public bool Dirty {
		get => _dirty;
		set {
			_dirty = value;
			saveCommand?.RaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// Any assignment marks the model dirty, even one that sets the same value.
	/// </summary>
	public string Server {
		get => server;
		set {
			server = value;
			Dirty = true;
			RaisePropertyChanged();
		}
	}

	public string Identity {
		get => identity;
		set {
			identity = value;
			Dirty = true;
			RaisePropertyChanged();
		}
	}

	public string QrCode {
		get => qrCode;
		set {
			qrCode = value;
			RaisePropertyChanged();
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
