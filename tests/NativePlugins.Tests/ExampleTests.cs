/*
 * Runs the built example program as a child dotnet process and checks only its exit codes. Both
 * crash modes must end with a nonzero code, and a run with no arguments must exit with zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NativePlugins.Tests
{
	public class ExampleTests
	{
		private static int RunExample(string arguments)
		{
			var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "example.dll") + "\" " + arguments)
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var process = Process.Start(start))
			{
				// Stderr is drained asynchronously while stdout is read, so neither pipe can fill
				// up and stall the child before it exits.
				var errors = process.StandardError.ReadToEndAsync();
				process.StandardOutput.ReadToEnd();
				errors.Wait();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void NativeCrashesEndTheProcessAbnormally()
		{
			Assert.NotEqual(0, RunExample("crash android"));
			Assert.NotEqual(0, RunExample("crash ios"));
			Assert.Equal(0, RunExample(""));
		}
	}
}
