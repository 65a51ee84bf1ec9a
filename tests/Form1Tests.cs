/*
 * Drives Form1 through its own controls against live PC/SC readers: an empty argument gives the
 * Config and ACS tools tabs, "/snr" gives the SAM serial view. The constructor writes a fresh
 * PTReaders.xml before each test and Dispose deletes its folder afterwards. Every test shares that
 * one path and the same two readers, so parallel runs are turned off. Private behaviour is reached
 * by reflection: Click raises a button's protected OnClick, and Call invokes non-public Form1
 * methods by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EPT_configurator.Tests
{
	/// <summary>
	/// Drives Form1 as the program does, against pcscd and the stand-in reader that
	/// stubs/start.sh starts: a SAM (serial 305419896, label "SAMApplet") in the first vpcd slot
	/// and no card in the second. No path here shows a MessageBox: under Mono nobody closes it.
	/// </summary>
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// Tests find reader rows by these exact names. The first reader holds a card and the
		/// second holds none.
		/// </summary>
		private const string CardReader = "Virtual PCD 00 00";
		private const string EmptyReader = "Virtual PCD 00 01";

		// LoadSettings looks in PTconf beside Application.ExecutablePath, here the test host.
		private readonly string configPath = Path.Combine(
			Path.GetDirectoryName(Application.ExecutablePath), "PTconf", "PTReaders.xml");

		public Form1Tests()
		{
			// CreateDirectory does nothing when the folder already exists, so a folder left over
			// from an earlier run does not break setup.
			Directory.CreateDirectory(Path.GetDirectoryName(this.configPath));
			// One CL reader, two SAM readers and an unrelated Other element, whose Keep attribute
			// the save test expects to survive a rewrite.
			File.WriteAllText(this.configPath, "<PTerminal><Other Keep=\"1\"/><PTReaders><CLReader Name=\"CL 1\"/>"
				+ "<ContactReaders><ContactReader Name=\"SAM 1\"/><ContactReader Name=\"SAM 2\"/></ContactReaders>"
				+ "</PTReaders></PTerminal>");
		}

		public void Dispose()
		{
			// The recursive delete also removes whatever btnSave wrote during the test.
			Directory.Delete(Path.GetDirectoryName(this.configPath), true);
		}

		private static T Get<T>(Form1 form, string name) where T : Control
		{
			// Single throws when no control, or more than one control, has this name, so a renamed
			// control fails at lookup.
			return (T)form.Controls.Find(name, true).Single();
		}

		/// <summary>
		/// Raises the button's Click event, which runs the handler that InitializeComponent wired.
		/// </summary>
		private static void Click(Form1 form, string button)
		{
			try
			{
				// OnClick is protected, so it is reached by reflection. Invoke wraps any exception
				// the handler throws in a TargetInvocationException.
				typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(Get<Button>(form, button), new object[] { EventArgs.Empty });
			}
			catch (TargetInvocationException ex)
			{
				// Unwrapping lets Assert.Throws see the handler's own exception, such as a
				// FormatException.
				throw ex.InnerException;
			}
		}

		private static object Call(Form1 form, string member, params object[] args)
		{
			// The result comes back boxed, so callers cast it. For example, GetGuardTime's int
			// arrives as object.
			return typeof(Form1).GetMethod(member, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		private static string[] Items(ListBox list)
		{
			return list.Items.Cast<object>().Select(item => item.ToString()).ToArray();
		}

		/// <summary>
		/// The row of a reader: listView1 shows its name, listView2 shows it in column 2.
		/// </summary>
		private static ListViewItem Reader(Form1 form, string list, string name)
		{
			// listView2 rows carry serial, label, reader and service, so the reader name sits in
			// subitem 2.
			int column = list == "listView1" ? 0 : 2;
			return Get<ListView>(form, list).Items.Cast<ListViewItem>().Single(item => item.SubItems[column].Text == name);
		}

		/// <summary>
		/// Selects a reader as a click would; Mono's ListView keeps no selection before its
		/// window exists.
		/// </summary>
		private static void Select(Form1 form, string reader)
		{
			// Reading Handle creates the ListView's window, so the Selected flag set next is kept.
			_ = Get<ListView>(form, "listView1").Handle;
			Reader(form, "listView1", reader).Selected = true;
		}

		/// <summary>
		/// Sets a tool field to a one-digit hex value that the stand-in does not hold yet, then
		/// reads it back: values below 16 come back as two upper-case digits.
		/// </summary>
		private static void AssertSetThenGet(Form1 form, string field, string set, string get, string format)
		{
			TextBox box = Get<TextBox>(form, field);
			Click(form, get);
			// Adding one modulo 16 always gives a value different from the current one. For
			// example, 0A gives 11 and formats as "B" with "X" or "b" with "x". 0F wraps to "0".
			string next = ((Convert.ToInt32(box.Text, 16) + 1) % 16).ToString(format);
			box.Text = next;
			Click(form, set);
			// Clearing the box proves that the next Get writes the text rather than leaving the
			// typed value in place.
			box.Text = "";
			Click(form, get);
			// "B" is expected back as "0B": two upper-case digits, whatever case was typed.
			Assert.Equal("0" + next.ToUpper(), box.Text);
		}

		[Fact]
		public void ConfigMode_ListsReadersCardInGreen_AndLoadsBothLists()
		{
			using (Form1 form = new Form1(""))
			{
				Assert.Equal(new[] { "Config", "ACS tools" }, Get<TabControl>(form, "tabControlConfig").TabPages.Cast<TabPage>().Select(page => page.Text));
				// Green means the card check found a card in that reader.
				Assert.Equal(Color.Green, Reader(form, "listView1", CardReader).ForeColor);
				Assert.Equal(Color.Black, Reader(form, "listView1", EmptyReader).ForeColor);
				Assert.Equal(new[] { "CL 1" }, Items(Get<ListBox>(form, "listBoxCL")));
				Assert.Equal(new[] { "SAM 1", "SAM 2" }, Items(Get<ListBox>(form, "listBoxSAM")));
			}
		}

		[Fact]
		public void Refresh_RereadsReaders()
		{
			using (Form1 form = new Form1(""))
			{
				ListView readers = Get<ListView>(form, "listView1");
				int count = readers.Items.Count;
				// Emptying the list first shows that btnRefresh rebuilds the rows rather than
				// leaving the old ones.
				readers.Items.Clear();
				Click(form, "btnRefresh");
				Assert.Equal(count, readers.Items.Count);
				Assert.Equal(Color.Green, Reader(form, "listView1", CardReader).ForeColor);
			}
		}

		[Fact]
		public void AddAndDel_ContactlessAndSamReaders()
		{
			using (Form1 form = new Form1(""))
			{
				ListBox cl = Get<ListBox>(form, "listBoxCL");
				ListBox sam = Get<ListBox>(form, "listBoxSAM");
				Select(form, CardReader);
				Click(form, "btnCLSet");
				Click(form, "btnSAMadd");
				Assert.Equal(new[] { "CL 1", CardReader }, Items(cl));
				Assert.Equal(new[] { "SAM 1", "SAM 2", CardReader }, Items(sam));
				// Index 0 is "CL 1" from the file, so clearing it leaves only the added reader.
				cl.SelectedIndex = 0;
				Click(form, "btnCLClear");
				// Index 1 is "SAM 2", the second loaded entry.
				sam.SelectedIndex = 1;
				Click(form, "btnSAMdel");
				Assert.Equal(new[] { CardReader }, Items(cl));
				Assert.Equal(new[] { "SAM 1", CardReader }, Items(sam));
			}
		}

		[Fact]
		public void Save_RewritesReaderElements_KeepsTheRest_WritesDuplicates()
		{
			using (Form1 form = new Form1(""))
			{
				Select(form, CardReader);
				Click(form, "btnSAMadd");
				Click(form, "btnSAMadd");
				Get<ListBox>(form, "listBoxCL").SelectedIndex = 0;
				Click(form, "btnCLClear");
				Click(form, "btnSave");
			}
			// The file is read only after the form is disposed, once btnSave has finished writing.
			XmlDocument doc = new XmlDocument();
			doc.Load(this.configPath);
			Assert.Equal("1", doc.SelectSingleNode("/PTerminal/Other/@Keep").Value);
			Assert.Empty(doc.SelectNodes("/PTerminal/PTReaders/CLReader"));
			// Adding the same reader twice yields two ContactReader elements; nothing removes
			// duplicates.
			Assert.Equal(new[] { "SAM 1", "SAM 2", CardReader, CardReader },
				doc.SelectNodes("/PTerminal/PTReaders/ContactReaders/ContactReader/@Name").Cast<XmlNode>().Select(name => name.Value));
		}

		[Fact]
		public void Tools_SetThenGetGuardTimeAndBuzzer_AndVersion()
		{
			using (Form1 form = new Form1(""))
			{
				Select(form, CardReader);
				AssertSetThenGet(form, "textBoxGuardTime", "butSetGuardTime", "butGetGuardTime", "X");
				AssertSetThenGet(form, "textBoxBuzzer", "btnSetBuzzer", "btnGetBuzzer", "x");
				Click(form, "butGetVersionFW");
				Assert.Equal("STAND-IN 1.00", Get<TextBox>(form, "textBoxVersionFW").Text);
			}
		}

		[Fact]
		public void Tools_InvalidHexThrowsFormatException()
		{
			using (Form1 form = new Form1(""))
			{
				Select(form, CardReader);
				Get<TextBox>(form, "textBoxGuardTime").Text = "zz";
				// "zz" is not hex, so parsing in the set handler throws, and no message box is
				// shown.
				Assert.Throws<FormatException>(() => Click(form, "butSetGuardTime"));
				Get<TextBox>(form, "textBoxBuzzer").Text = "1g";
				Assert.Throws<FormatException>(() => Click(form, "btnSetBuzzer"));
			}
		}

		[Fact]
		public void SnrMode_ShowsSerialAppletReaderAndService_ReloadRereads()
		{
			using (Form1 form = new Form1("/snr"))
			{
				Assert.Equal(new[] { "SAM config" }, Get<TabControl>(form, "tabControlConfig").TabPages.Cast<TabPage>().Select(page => page.Text));
				ListView rows = Get<ListView>(form, "listView2");
				rows.Items.Clear();
				Click(form, "buttonSamNrConfigReload");
				// Expected subitems: the serial in decimal, the applet label, the reader name and
				// the service name.
				Assert.Equal(new[] { "305419896", "SAMApplet", CardReader, "SmartCardService" },
					Reader(form, "listView2", CardReader).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text));
			}
		}

		[Fact]
		public void ReaderWithoutCard_GettersNegative_SettersNonzero_SerialViewEmpty()
		{
			using (Form1 form = new Form1("/snr"))
			{
				// With no card the transmit returns null, so the getters yield -1 and the setters
				// 1.
				Assert.True((int)Call(form, "GetGuardTime", EmptyReader) < 0);
				Assert.True((int)Call(form, "GetBuzzer", EmptyReader) < 0);
				Assert.NotEqual(0, (int)Call(form, "SetGuardTime", EmptyReader, 1));
				Assert.NotEqual(0, (int)Call(form, "SetBuzzer", EmptyReader, 1));
				Assert.Equal("", (string)Call(form, "GetVersionFW", EmptyReader));
				// An unreadable serial shows as 0 and an unreadable label as "".
				Assert.Equal(new[] { "0", "", EmptyReader, "SmartCardService" },
					Reader(form, "listView2", EmptyReader).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text));
			}
		}
	}
}
