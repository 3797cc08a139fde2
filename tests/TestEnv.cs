using System;
using System.IO;
using MiveLinDomain;
using Xunit;

// Tests share the registry overrides of PathTool, the working directory and the windows of the display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeerMark.Tests
{
	/// <summary>
	/// Runs the tests from the build's output folder, as the programs are started (DESIGN.md): the
	/// program folder is then LanneNo/MiveLin under the working directory.
	/// </summary>
	public static class TestEnv
	{
		public static readonly string OutputDir;
		public static readonly string ProgramDir;

		static TestEnv()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "build", "LanneNo", "MiveLin")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			OutputDir = Path.Combine(dir, "build");
			ProgramDir = Path.Combine(OutputDir, "LanneNo", "MiveLin");
			Directory.SetCurrentDirectory(OutputDir);
		}

		public static string Schema { get { return Path.Combine(ProgramDir, "clientSchema.sql"); } }

		/// <summary>A path in a new temporary folder; the file does not exist yet.</summary>
		public static string TempFile(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "peermark-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		/// <summary>A model on a new database made from the shipped schema.</summary>
		public static Model NewModel()
		{
			return new Model(Schema, TempFile("mivelin.db"));
		}
	}
}
