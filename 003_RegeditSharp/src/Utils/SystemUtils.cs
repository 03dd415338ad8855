/*
 * Maps the processor architecture recorded for the assembly defining string onto a three-value
 * enum.
 */
using System.Reflection;

namespace RegeditSharp.Utils;
	class SystemUtils
	{
		public enum Architecture
		{
			x64,
			x86,
			ARM
		}

		public static Architecture Processor
		{
			get
			{
				switch (typeof(string).Assembly.GetName().ProcessorArchitecture)
				{
					case ProcessorArchitecture.X86:
						return Architecture.x86;
					case ProcessorArchitecture.Amd64:
					case ProcessorArchitecture.IA64:
						return Architecture.x64;
					case ProcessorArchitecture.Arm:
						return Architecture.ARM;
					// Any other value, such as MSIL or None, also falls back to x64.
					default:
						return Architecture.x64;
				}
			}
		}
	}
