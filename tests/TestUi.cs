using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using MiveLinDomain.Database;

namespace PeerMark.Tests
{
	/// <summary>
	/// Drives windows as a user would: input through the controls' own event methods, modal
	/// windows answered from a timer.
	/// </summary>
	static class Ui
	{
		internal static void On(object control, string method, object args)
		{
			control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
				null, new[] { args.GetType() }, null).Invoke(control, new[] { args });
		}

		internal static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true)[0];
		}

		internal static T Shown<T>(T control, int width = 600, int height = 400) where T : Control
		{
			Form form = new Form();
			form.ClientSize = new Size(width, height);
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
			Application.DoEvents();
			return control;
		}

		internal static void Click(Control c, Point p, MouseButtons button = MouseButtons.Left, int clicks = 1)
		{
			On(c, "OnMouseDown", new MouseEventArgs(button, clicks, p.X, p.Y, 0));
			On(c, "OnMouseUp", new MouseEventArgs(button, clicks, p.X, p.Y, 0));
		}

		/// <summary>Types text into c and leaves it.</summary>
		internal static void Type(Control c, string text)
		{
			c.Text = text;
			On(c, "OnValidated", EventArgs.Empty);
		}

		internal static void SetFirstRun(DateTime? date)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\LanneNo\\MiveLin");
			if (date == null) key.DeleteValue("firstrun.date", false);
			else key.SetValue("firstrun.date", DateTool.format(date.Value));
			key.Close();
		}

		/// <summary>
		/// Runs act while a timer answers the modal windows it opens: message boxes are closed,
		/// file dialogs get file and are accepted, or are cancelled, other dialogs are left by their
		/// cancel button (Esc). Gives the titles seen.
		/// </summary>
		internal static List<string> Answering(Action act, string file = null)
		{
			List<string> titles = new List<string>();
			HashSet<Form> seen = new HashSet<Form>();
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!f.Modal || !seen.Add(f)) continue;
					titles.Add(f.Text);
					if (f.GetType().Name == "MessageBoxForm") f.Close();
					else if (f.GetType().Name == "DialogForm")
					{
						ComboBox name = f.Controls.OfType<ComboBox>().First(b => b.DropDownStyle != ComboBoxStyle.DropDownList);
						name.Text = file ?? "";
						f.Controls.OfType<Button>().First(b => file == null ? b.Text == "Cancel" : b.Text == "Save" || b.Text == "Open").PerformClick();
					}
					else if (f.CancelButton != null) f.CancelButton.PerformClick();
				}
			};
			timer.Start();
			try { act(); }
			finally { timer.Dispose(); }
			return titles;
		}

	}
}
