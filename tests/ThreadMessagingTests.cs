/*
 * Checks the ThreadMessaging types. A ProcessMailBox named after a PeerWindow's handle delivers
 * text to that other process, which prints it. A full mailbox makes SetContent wait out its
 * timeout and return false. A ThreadChannel of capacity two keeps order, holds a third Send until
 * a Receive frees a slot, and ends a blocked Receive with ThreadInterruptedException when its
 * thread is interrupted. PeerWindow runs a C# script in a child process and reads its printed
 * lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ThreadMessaging;
using Xunit;

namespace PeerMark.Tests
{
	public class ThreadMessagingTests
	{
		[Fact]
		public void MailBoxCarriesMessageToProcessWaitingOnIt()
		{
			using (PeerWindow peer = new PeerWindow())
			using (ProcessMailBox box = new ProcessMailBox(peer.Handle, 1024))
			{
				Assert.True(box.SetContent("database-change:none", TimeSpan.FromSeconds(5)));
				Assert.Equal("database-change:none", peer.ReadLine());
			}
		}

		[Fact]
		public void SetContentOnFullMailBoxFailsAfterTimeout()
		{
			using (ProcessMailBox box = new ProcessMailBox("PeerMark.Tests.FullBox", 1024))
			{
				// TimeSpan.Zero still succeeds here because the box is empty and no wait is
				// needed; this first message leaves it full.
				Assert.True(box.SetContent("first", TimeSpan.Zero));
				Stopwatch waited = Stopwatch.StartNew();
				Assert.False(box.SetContent("second", TimeSpan.FromMilliseconds(300)));
				Assert.True(waited.ElapsedMilliseconds >= 300);
			}
		}

		[Fact]
		public void ChannelKeepsOrderBlocksWhenFullAndEndsReceiveOnInterrupt()
		{
			ThreadChannel channel = new ThreadChannel(2);
			Thread sender = new Thread(() => { for (int i = 0; i < 3; i++) channel.Send(i); });
			sender.Start();
			// Capacity 2: sends of 0 and 1 go through and the third blocks, so the sender is still
			// running after 300 ms.
			Assert.False(sender.Join(300));
			Assert.Equal(0, channel.Receive());
			// Taking 0 frees a slot, which lets the third send finish.
			Assert.True(sender.Join(5000));
			Assert.Equal(1, channel.Receive());
			Assert.Equal(2, channel.Receive());

			Exception ended = null;
			Thread receiver = new Thread(() => { try { channel.Receive(); } catch (Exception e) { ended = e; } });
			receiver.Start();
			Assert.False(receiver.Join(200));
			receiver.Interrupt();
			Assert.True(receiver.Join(5000));
			Assert.IsType<ThreadInterruptedException>(ended);
		}
	}

	/// <summary>A "Peer>Mark" window in another process (tests/PeerWindow.csx) watching its mailbox.</summary>
	sealed class PeerWindow : IDisposable
	{
		private readonly Process process;
		public readonly string Handle;

		public PeerWindow()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries until a folder holds PeerWindow.csx.
			while (!File.Exists(Path.Combine(dir, "PeerWindow.csx")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			process = Process.Start(new ProcessStartInfo("csharp", string.Format(
				"-r:System.Drawing -r:System.Windows.Forms -r:\"{0}\" -s \"{1}\"",
				typeof(ProcessMailBox).Assembly.Location, Path.Combine(dir, "PeerWindow.csx")))
				{ UseShellExecute = false, RedirectStandardOutput = true });
			// The script's first printed line is the name its mailbox is opened on; later lines
			// are the messages it received.
			Handle = ReadLine();
		}

		/// <summary>The next line the window printed; null if none came within 15 seconds.</summary>
		public string ReadLine()
		{
			Task<string> line = process.StandardOutput.ReadLineAsync();
			return line.Wait(15000) ? line.Result : null;
		}

		public bool Exited(int milliseconds)
		{
			return process.WaitForExit(milliseconds);
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			process.Dispose();
		}
	}
}
