/*
 * Tests the ConfigUpdater window end to end on temporary copies of a small adapter config. Each
 * test writes Original into its own temp folder and fills the File box or browses to the file. It
 * then presses Browse or Update through Press, whose timer answers and records whichever box the
 * click opens. The checks read the recorded titles, the status label, the saved XML through
 * namespaced XPath, and the folder's file list for a backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Belnelia.EnterpriseConnect.AtAdapter.Transports.IntegrationFramework.Configuration.Tests
{
	/// <summary>
	/// Drives the real window as a user would: it is shown, its File box is filled and its buttons
	/// are pressed. Opening it for each test is the start job's test.
	/// </summary>
	public class ConfigUpdaterTests : IDisposable
	{
		/// <summary>
		/// Holds one global variable and one template, so Update must keep these and append only
		/// what is absent.
		/// </summary>
		private const string Original =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
			"<Adapter xmlns=\"urn:adapter\">\n" +
			"<GlobalVariables><GlobalVariable><Name>MessageSourceWorkspace</Name><Value>kept</Value></GlobalVariable></GlobalVariables>\n" +
			"<TransportServices><TransportServiceTemplates><TransportServiceTemplate><TemplateName>Other</TemplateName></TransportServiceTemplate></TransportServiceTemplates></TransportServices>\n" +
			"</Adapter>\n";

		/// <summary>
		/// xUnit builds a new instance per test, so each test gets its own folder and window.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly ConfigUpdater _window = new ConfigUpdater();
		private readonly List<string> _titles = new List<string>();

		public ConfigUpdaterTests()
		{
			Directory.CreateDirectory(_folder);
			// The window is shown so its buttons respond to PerformClick as they would to a user.
			_window.Show();
		}

		public void Dispose()
		{
			_window.Dispose();
			Directory.Delete(_folder, true);
		}

		private TextBox FileBox
		{
			// Searching all children finds the box inside nested containers; indexing [0] throws
			// if the name is absent.
			get { return (TextBox)_window.Controls.Find("_txtFile", true)[0]; }
		}

		private string Status
		{
			// The status label is a StatusStrip item, not a control, so it is reached through
			// Items by name.
			get { return ((StatusStrip)_window.Controls.Find("statusStrip1", true)[0]).Items["_lblStatus"].Text; }
		}

		private string WriteConfig(string name)
		{
			string path = Path.Combine(_folder, name);
			File.WriteAllText(path, Original);
			return path;
		}

		/// <summary>
		/// Presses a button. A timer answers each modal box or dialog that opens meanwhile: it records
		/// its title, then types the path into the first dialog's file-name box and presses Open, or
		/// closes it.
		/// </summary>
		private void Press(string button, string path = null)
		{
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					// Takes the most recently opened form other than the main window; early ticks
					// before any box appears do nothing.
					Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != _window);
					if (form == null)
					{
						return;
					}
					_titles.Add(form.Text);
					// With a path, only the first box gets the file name; any later box, or every
					// box when no path is given, is just closed.
					if (path == null || _titles.Count > 1)
					{
						form.Close();
						return;
					}
					form.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
					form.Controls.OfType<Button>().First(open => open.Text == "Open").PerformClick();
				};
				// Started before the click because PerformClick returns only once the opened box
				// closes, and the ticks arrive during that modal loop.
				timer.Start();
				((Button)_window.Controls.Find(button, true)[0]).PerformClick();
			}
		}

		private static string[] Texts(XmlDocument document, string xpath)
		{
			XmlNamespaceManager names = new XmlNamespaceManager(document.NameTable);
			// Maps prefix a to the config's default namespace; unprefixed XPath names would match
			// no element.
			names.AddNamespace("a", "urn:adapter");
			return document.SelectNodes(xpath, names).Cast<XmlNode>().Select(node => node.InnerText).ToArray();
		}

		[Fact]
		public void BrowsePutsTheChosenFileIntoTheFileBox()
		{
			string path = WriteConfig("chosen.xml");

			Press("_btnBrowse", path);

			Assert.Equal(new[] { "Open" }, _titles);
			Assert.Equal(path, FileBox.Text);
		}

		[Fact]
		public void UpdateAppendsTheMissingEntriesAfterWritingABackup()
		{
			string path = WriteConfig("cfg.xml");
			FileBox.Text = path;

			Press("_btnAdd");

			Assert.Equal(new[] { "Completed" }, _titles);
			Assert.Equal("Completed successfully. Click 'Update' to process another file.", Status);
			XmlDocument saved = new XmlDocument();
			saved.Load(path);
			// The existing name stays first and the four added ones follow in this order.
			Assert.Equal(new[] { "MessageSourceWorkspace", "MessageSourceAliasingDomain", "MessageSourceOther", "GuaranteedMessageName", "IntegrationFrameworkTransportPath" },
				Texts(saved, "/a:Adapter/a:GlobalVariables/a:GlobalVariable/a:Name"));
			Assert.Equal(new[] { "Other", "IntegrationFrameworkTransportTemplate" },
				Texts(saved, "/a:Adapter/a:TransportServices/a:TransportServiceTemplates/a:TransportServiceTemplate/a:TemplateName"));
			Assert.Equal(new[] { "IntegrationFrameworkTransportService" },
				Texts(saved, "/a:Adapter/a:TransportServices/a:TransportService[@Template='IntegrationFrameworkTransportTemplate']/a:ServiceName"));

			// Single throws unless exactly one file besides the config exists, so this also proves
			// one backup was written.
			string backup = Directory.GetFiles(_folder).Single(file => file != path);
			XmlDocument original = new XmlDocument();
			original.LoadXml(Original);
			XmlDocument backedUp = new XmlDocument();
			backedUp.Load(backup);
			// Comparing parsed markup lets the backup differ from Original in whitespace and line
			// endings.
			Assert.Equal(original.OuterXml, backedUp.OuterXml);
		}

		[Fact]
		public void UpdateWritesNothingWhenAllEntriesExist()
		{
			string path = WriteConfig("cfg.xml");
			FileBox.Text = path;
			// The first Update adds every entry; the files and text captured here show the second
			// press writes no backup and no change.
			Press("_btnAdd");
			string[] files = Directory.GetFiles(_folder);
			string updated = File.ReadAllText(path);

			Press("_btnAdd");

			Assert.Equal(new[] { "Completed" }, _titles);
			Assert.Equal("All exist, no modifications made. Click 'Update' to process another file.", Status);
			Assert.Equal(files, Directory.GetFiles(_folder));
			Assert.Equal(updated, File.ReadAllText(path));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("cfg")]
		public void UpdateReportsAnErrorAndWritesNothing(string name)
		{
			// Both an empty box and a file named without the .xml extension are expected to give
			// the Error box.
			FileBox.Text = name == null ? "" : WriteConfig(name);

			Press("_btnAdd");

			Assert.Equal(new[] { "Error" }, _titles);
			Assert.Equal("Error occurred. Please correct the problem and click 'Update' again.", Status);
			// Zero files for the empty box, one for the named file, so no backup was made in
			// either case.
			Assert.Equal(name == null ? 0 : 1, Directory.GetFiles(_folder).Length);
			if (name != null)
			{
				Assert.Equal(Original, File.ReadAllText(FileBox.Text));
			}
		}
	}
}
