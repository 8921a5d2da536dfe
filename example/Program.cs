// The library's short example: a small stand-in device, and UploadDownloadManager2's upload into the offline dataset,
// upload for print and download, through the stand-in host.
using System;
using System.Linq;
using DeviceDriverAccess.Types;
using StandIns;
using ZenbeFen.DeviceDriver.UploadDownload;

// Builds a small device with menus, variables and a method, and links a host and an
// UploadDownloadManager2 to each other. It then runs an upload into the offline dataset and an
// upload for print, sets every offline value to "9", and runs a download. Run reports each job's
// result, the lines the host received and each device, online or offline value that changed.
Device device = new Device();
device.AddMenu("MAIN", "Main", "TEMPERATURE", "UNIT", "SERIAL", "SETTINGS", "RESET_COUNTER");
device.AddMenu("SETTINGS", "Settings", "GAIN");
device.AddVariable("TEMPERATURE", "Temperature", "21.5", "20.0", "19.0");
device.AddVariable("UNIT", "Unit", "degC", "degF", "K").Handling = eHandling.eHandling_ReadOnly;
device.AddVariable("SERIAL", "Serial number", "A-17", "none", "none").Valid = false;
device.AddVariable("GAIN", "Gain", "2", "1", "4");
device.AddMethod("RESET_COUNTER", "Reset counter", eMethodExecStatus.kMethodExec_Ok);

Host host = new Host(device, "MAIN");
UploadDownloadManager2 manager = new UploadDownloadManager2();
// Host and manager hold references to each other, and both are set before any job runs.
manager.Host = host;
host.Manager = manager;

Run("Upload into the offline dataset", () => manager.PerformUploadFromDevice(true));
Run("Upload for print", () => manager.PerformUploadFromDevice(false));

Console.WriteLine("(the offline dataset is edited: every variable's offline value gets '9')");
foreach (Variable variable in device.Variables)
{
	variable.OfflineValue = "9";
}
Run("Download", manager.PerformDownloadToDevice);

void Run(string title, Func<bool> job)
{
	// Takes one snapshot per variable. The loop below matches each snapshot to its variable by
	// index i, so device.Variables must list the variables in the same order both times.
	var before = device.Variables.Select(v => new[] { v.DeviceValue, v.OnlineValue, v.OfflineValue }).ToList();
	// Clearing the log means only this job's host lines are printed.
	host.Received.Clear();
	bool ok = job();

	Console.WriteLine("== {0}: {1}", title, ok);
	foreach (string line in host.Received)
	{
		Console.WriteLine("   host <- " + line);
	}
	int i = 0;
	foreach (Variable v in device.Variables)
	{
		string[] old = before[i++];
		string[] now = { v.DeviceValue, v.OnlineValue, v.OfflineValue };
		string[] dataset = { "device", "online", "offline" };
		for (int d = 0; d < 3; d++)
		{
			if (old[d] != now[d])
			{
				Console.WriteLine("   {0} {1}: {2} -> {3}", v.Name, dataset[d], old[d], now[d]);
			}
		}
	}
}
