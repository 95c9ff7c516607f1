/*
 * Holds address and mask pairs for the cb and rsi interfaces.
 */
using System.Net;

namespace SOLSALOR.Json
{
	public class ConfigIP
	{
		public IPAddress ip;
		public IPAddress mask;
	}

	public class Config
	{
		public ConfigIP cb;
		public ConfigIP rsi;
	}
}
