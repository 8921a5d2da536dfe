using System.Linq;
using DeviceDriverAccess.Types;
using StandIns;
using Xunit;
using ZenbeFen.DeviceDriver.UploadDownload;

namespace UploadDownload.Tests
{
	// Every test runs a job through the public managers, over the stand-in host and device.
	public class UploadDownloadManagerTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test starts with an empty device.
		/// </summary>
		readonly Device _Device = new Device();
		Host _Host;

		T Start<T>(T manager, string menuName = "MAIN") where T : UploadDownloadManager
		{
			_Host = new Host(_Device, menuName);
			manager.Host = _Host;
			// The back-reference lets the device's method error messages reach the manager under
			// test.
			_Host.Manager = manager;
			return manager;
		}

		string ErrorMessage
		{
			// Single fails when there are no error lines or more than one, so each use also checks
			// that exactly one error was sent.
			get { return _Host.Received.Single(line => line.StartsWith("Error: ")); }
		}

		// ---- the jobs

		[Fact]
		public void UploadCopiesTheDeviceValuesIntoTheOfflineDatasetWithAuditTrail()
		{
			_Device.AddMenu("MAIN", "Main", "A", "SUB");
			_Device.AddMenu("SUB", "Sub", "B");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			Variable b = _Device.AddVariable("B", "Beta", "2", "0", "y");

			Assert.True(Start(new UploadDownloadManager()).PerformUploadFromDevice(true));

			Assert.Equal(new[] { "1", "2" }, new[] { a.OfflineValue, b.OfflineValue });
			Assert.Contains("Audit A: x -> 1", _Host.Received);
			Assert.Contains("Audit B: y -> 2", _Host.Received);
		}

		[Fact]
		public void Upload2CopiesOnlyTheValidVariablesAndExecutesTheMethod()
		{
			_Device.AddMenu("MAIN", "Main", "A", "INVALID", "M");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			Variable invalid = _Device.AddVariable("INVALID", "Invalid", "2", "0", "y");
			invalid.Valid = false;
			Method m = _Device.AddMethod("M", "Method", eMethodExecStatus.kMethodExec_Ok);

			Assert.True(Start(new UploadDownloadManager2()).PerformUploadFromDevice(true));

			Assert.Equal("1", a.OfflineValue);
			// The invalid variable keeps its offline value "y".
			Assert.Equal("y", invalid.OfflineValue);
			Assert.Equal(1, m.Executions);
		}

		[Fact]
		public void UploadForPrintReadsTheDeviceAndLeavesTheOfflineDatasetUnchanged()
		{
			_Device.AddMenu("PRINT", "Print", "A");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			UploadDownloadManager manager = Start(new UploadDownloadManager(), "MAIN");
			// MAIN does not exist on this device, so success shows that the run with false reads
			// PrintMenuName.
			_Host.PrintMenuName = "PRINT";

			Assert.True(manager.PerformUploadFromDevice(false));

			Assert.Equal("1", a.OnlineValue);
			Assert.Equal("x", a.OfflineValue);
		}

		[Fact]
		public void DownloadWritesTheOfflineValuesToTheDeviceExceptReadOnlyOnesAndRefreshesTheOnlineDataset()
		{
			_Device.AddMenu("MAIN", "Main", "A", "READONLY");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "5");
			Variable readOnly = _Device.AddVariable("READONLY", "Read-only", "r", "0", "9");
			// Variables are read-write by default; this one drops the write flag.
			readOnly.Handling = eHandling.eHandling_ReadOnly;

			Assert.True(Start(new UploadDownloadManager()).PerformDownloadToDevice());

			Assert.Equal("5", a.DeviceValue);
			Assert.Contains("NotifyVariableDownloaded A", _Host.Received);
			Assert.Contains("Audit A: 5", _Host.Received);
			Assert.Equal("r", readOnly.DeviceValue);
			Assert.DoesNotContain("NotifyVariableDownloaded READONLY", _Host.Received);
			// The online value was "0" before, so "r" shows that the online dataset was refreshed
			// from the device.
			Assert.Equal("r", readOnly.OnlineValue);
		}

		[Fact]
		public void CancelFromTheProgressCallbackEndsTheRunAndSkipsTheRestOfTheMenu()
		{
			_Device.AddMenu("MAIN", "Main", "A", "B");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			Variable b = _Device.AddVariable("B", "Beta", "2", "0", "y");
			UploadDownloadManager manager = Start(new UploadDownloadManager());
			_Host.OnProgress = (message, percent) =>
			{
				// A's online value is "1" only after A has been read, so the cancel comes before B
				// is read.
				if (a.OnlineValue == "1")
				{
					manager.CancelAction();
				}
			};

			Assert.False(manager.PerformUploadFromDevice(true));

			Assert.Equal("0", b.OnlineValue);
			// After the cancel, nothing is copied into the offline dataset.
			Assert.Equal("x", a.OfflineValue);
		}

		[Theory]
		[InlineData(false, true, "line broken")]
		[InlineData(false, false, "A communication error occurred.")]
		[InlineData(true, true, "line broken")]
		public void ACommunicationFailureIsReportedWithTheLabelAndTheDevicesLastError(bool download, bool lastErrorKept, string expected)
		{
			_Device.AddMenu("MAIN", "Main", "A");
			_Device.AddVariable("A", "Alpha", "1", "0", "x").CommunicationError = "line broken";
			if (lastErrorKept)
			{
				// Without this variable the message falls back to the dictionary text for a
				// communication error.
				_Device.AddVariable(Device.LastCommunicationError, "Last error", "", "", "");
			}
			UploadDownloadManager manager = Start(new UploadDownloadManager());

			Assert.False(download ? manager.PerformDownloadToDevice() : manager.PerformUploadFromDevice(true));

			Assert.Contains("VARIABLE: Alpha - failed: " + expected, ErrorMessage);
		}

		[Fact]
		public void AMethodsProgramErrorCarriesTheMessagesTrackedWhileItRuns()
		{
			_Device.AddMenu("MAIN", "Main", "M");
			_Device.AddMethod("M", "Method", eMethodExecStatus.kMethodExec_ProgramError).ErrorMessage = "motor stalled";

			Assert.False(Start(new UploadDownloadManager2()).PerformUploadFromDevice(true));

			// Carriage returns are removed so the check holds whether lines end in \r\n or \n.
			Assert.Contains("motor stalled\nThe method execution failed.", ErrorMessage.Replace("\r", ""));
		}

		[Fact]
		public void ASecondRunWhileOneRunsReturnsFalse()
		{
			_Device.AddMenu("MAIN", "Main", "A");
			_Device.AddVariable("A", "Alpha", "1", "0", "x");
			UploadDownloadManager manager = Start(new UploadDownloadManager());
			bool? second = null;
			// Only the first progress message starts a second run; later ones keep its result.
			_Host.OnProgress = (message, percent) => second = second ?? manager.PerformDownloadToDevice();

			Assert.True(manager.PerformUploadFromDevice(true));

			// The check also fails if second stays null, that is, if no progress message arrived.
			Assert.False(second);
		}

		// ---- the rules the jobs rest on

		[Fact]
		public void InvalidNotPresentAndWriteOnlyItemsAreNotRead()
		{
			// Every item except A is skipped for a different reason: invalid, inside an invalid
			// submenu, not present, or write-only.
			_Device.AddMenu("MAIN", "Main", "INVALID", "SUB", "ABSENT", "WRITEONLY", "A").NotPresent.Add("ABSENT");
			_Device.AddMenu("SUB", "Sub", "B").Valid = false;
			_Device.AddVariable("INVALID", "Invalid", "1", "0", "x").Valid = false;
			_Device.AddVariable("B", "Beta", "1", "0", "x");
			_Device.AddVariable("ABSENT", "Absent", "1", "0", "x");
			_Device.AddVariable("WRITEONLY", "Write-only", "1", "0", "x").Handling = eHandling.eHandling_WriteOnly;
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");

			Assert.True(Start(new UploadDownloadManager()).PerformUploadFromDevice(false));

			Assert.Equal("1", a.OnlineValue);
			Assert.All(_Device.Variables.Where(v => v != a), v => Assert.Equal("0", v.OnlineValue));
		}

		[Fact]
		public void AMethodThatAbortsStopsTheRestOfItsMenu()
		{
			_Device.AddMenu("MAIN", "Main", "M", "A", "N");
			_Device.AddMethod("M", "Method", eMethodExecStatus.kMethodExec_Abort);
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "5");
			Method n = _Device.AddMethod("N", "Next", eMethodExecStatus.kMethodExec_Ok);

			Assert.False(Start(new UploadDownloadManager2()).PerformDownloadToDevice());

			// The abort comes before A, so A's device value stays "1" and N never runs.
			Assert.Equal("1", a.DeviceValue);
			Assert.Equal(0, n.Executions);
		}

		[Theory]
		[InlineData(eMethodExecStatus.kMethodExec_Abort)]
		[InlineData(eMethodExecStatus.kMethodExec_Ok)]
		public void AnUpload2EndedBeforeAVariableStopsObservingIt(eMethodExecStatus result)
		{
			_Device.AddMenu("MAIN", "Main", "M", "A");
			Method m = _Device.AddMethod("M", "Method", result);
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			UploadDownloadManager manager = Start(new UploadDownloadManager2());
			if (result == eMethodExecStatus.kMethodExec_Ok)
			{
				// The method that does not abort is followed by a cancel.
				_Host.OnProgress = (message, percent) =>
				{
					if (m.Executions > 0)
					{
						manager.CancelAction();
					}
				};
			}

			Assert.False(manager.PerformUploadFromDevice(true));

			Assert.Equal("x", a.OfflineValue);
			// Every observation started during the run must have been stopped.
			Assert.Equal(0, _Device.OpenObservations);
		}

		[Fact]
		public void ABrokenConnectionEndsTheRunWithFalse()
		{
			_Device.AddMenu("MAIN", "Main", "A");
			Variable a = _Device.AddVariable("A", "Alpha", "1", "0", "x");
			UploadDownloadManager manager = Start(new UploadDownloadManager());
			_Host.IsConnectionBroken = true;

			Assert.False(manager.PerformUploadFromDevice(true));

			// A broken connection means nothing is read, so the online value stays "0".
			Assert.Equal("0", a.OnlineValue);
		}

		[Fact]
		public void AnUnknownMenuFailsWithAReport()
		{
			Assert.False(Start(new UploadDownloadManager(), "NOPE").PerformUploadFromDevice(true));

			Assert.StartsWith("Error: The upload failed.", ErrorMessage);
		}
	}
}
