/*
 * Finds the IPS address that belongs to a robot controller. The controller is first asked through
 * a robot API connection. If that fails for any reason, the exception is logged and an FTP
 * fallback reads a folder path from system.dir on /hd0a, then the first line of internal/pibip.txt
 * under it. IsRw6 only reports whether the robot API connection can read the RAPID execution
 * state. Failures end in false or null rather than in exceptions.
 */
using DRAVEVIO.Robotics.Paint.IO.FileSystem.FTP;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.RobApi2;
using System;
using System.IO;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
	class IpsIp
	{
		static internal bool IsRw6(string mcIp, string userName, string password)
		{
			try
			{
				using (RobApi2Connection rw6 = new RobApi2Connection(mcIp, userName, password))
				{
					var executionState = rw6.Rapid.ExecutionState;
					return true;
				}
			}
			catch (Exception e)
			{
				Log.Exception(e, Log.Severity.D);
			}
			return false;
		}

		static internal string GetIpOfAssociatedIps(string mcIp, string userName, string password)
		{
			Log.Msg(Log.Severity.I, "Controller:GetIpOfAssociatedIps", "mcip {0} ", mcIp);

			try
			{
				using (RobApi2Connection rw6 = new RobApi2Connection(mcIp, userName, password))
				{
					var paintIpsAdr = rw6.Paint.IpsIpAddress;
					return paintIpsAdr.GetIPAddressAsync().Result.ToString();
				}
			}
			catch (Exception e)
			{
				Log.Exception(e, Log.Severity.D);
			}
			return GetIpOfAssociatedIpsUsingFtp(mcIp, userName, password);
		}

		private static string GetIpOfAssociatedIpsUsingFtp(string mcIp, string userName, string password)
		{
			try
			{
				FtpFileService ftp = new FtpFileService(mcIp, userName, password, "/hd0a");
				var file = ftp.GetFile("system.dir");
				string ipIps = null;
				if (file != null)
				{
					StreamReader dirReader = new StreamReader(file);
					string line = dirReader.ReadLine();
					dirReader.Close();
					// For example, if the first line of system.dir is X, the IPS IP is read from
					// X/internal/pibip.txt; a missing file at either step leaves null.
					string pibIpPath = line + "/internal/pibip.txt";
					file = ftp.GetFile(pibIpPath);
					if (file != null)
					{
						StreamReader sr = new StreamReader(file);
						ipIps = sr.ReadLine();
						sr.Close();
					}
				}
				return ipIps;
			}
			catch (Exception e)
			{
				Log.Msg(Log.Severity.I, "Controller:FindMatchingIpsIp", "Failed to find IPS for mcIp {0} Exception: {1}", mcIp, e.Message);
			}
			return null;
		}
	}
}
