/*
 * Tests the whole command-line build by calling the program's entry point on a generated XML build
 * file and checking its console output and the C source, batch file and errors it writes. Each
 * instance gets its own temporary folder, created in the constructor and deleted in Dispose.
 * Bitmap writes input images, Build wraps an action body in a dol root and runs Main, and CFile
 * reads back the generated C. Expected C fragments are matched as text, including tabs and
 * Environment.NewLine line breaks.
 */
using System;
using System.Drawing;
using System.IO;
using EasyDolMaker;
using Xunit;

namespace EasyDolMaker.Tests{
	/// <summary>
	/// Runs the program's own Main on build files and bitmaps written to a temp folder.
	/// </summary>
	public class MainTests : IDisposable{

		/// <summary>
		/// A new Guid per instance keeps folders apart; xUnit builds a new instance for each test,
		/// so one test's game.c never appears in another.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "edm-" + Guid.NewGuid().ToString("N"));

		public MainTests(){
			Directory.CreateDirectory(dir);
		}

		public void Dispose(){
			// An IOException from the delete is swallowed, so a folder that can't be removed does
			// not turn into a test failure.
			try{ Directory.Delete(dir, true); }catch(IOException){}
		}

		private string In(string name){
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// The array is indexed [row, column]: GetLength(0) is the height and GetLength(1) the
		/// width, so {{White, Red}, {Black, Blue}} gives a 2x2 image with White and Red on the top
		/// row.
		/// </summary>
		private string Bitmap(string name, Color[,] pixels){
			using(Bitmap bmp = new Bitmap(pixels.GetLength(1), pixels.GetLength(0))){
				for(int y=0; y<pixels.GetLength(0); y++)
					for(int x=0; x<pixels.GetLength(1); x++)
						bmp.SetPixel(x, y, pixels[y, x]);
				bmp.Save(In(name), System.Drawing.Imaging.ImageFormat.Bmp);
			}
			return In(name);
		}

		/// <summary>
		/// Redirects Console.Out to a StringWriter while the entry point runs and returns
		/// everything it printed. The finally block restores the previous writer even if the
		/// invoked Main throws, so later tests still write to the real console.
		/// </summary>
		private static string Main(params string[] args){
			TextWriter previous = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try{
				// args is wrapped in an object array so reflection passes it as Main's single
				// string[] parameter and does not spread it as separate arguments.
				typeof(Util).Assembly.EntryPoint.Invoke(null, new object[]{ args });
			}finally{
				Console.SetOut(previous);
			}
			return output.ToString();
		}

		/// <summary>Writes the build file with the given body under a dol root and runs Main on it.</summary>
		private string Build(string body, string init = "1", string declaration = "<?xml version=\"1.0\"?>"){
			// Output, C file and init attributes are set here, so every build writes game.dol and
			// game.c into the test folder.
			string xml = declaration + "<dol output=\"" + In("game.dol") + "\" c=\"" + In("game.c") + "\" init=\"" + init + "\">" + body + "</dol>";
			File.WriteAllText(In("build.xml"), xml);
			return Main(In("build.xml"));
		}

		private string CFile(){
			return File.ReadAllText(In("game.c"));
		}

		[Fact]
		public void CommandLineNeedsOneExistingFile(){
			// With no arguments the usage line is printed; with a path that does not exist the
			// error names that path.
			Assert.Contains("Use: EasyDolMaker.exe <build.xml>", Main());
			Assert.Contains("Error: file " + In("none.xml") + " not found.", Main(In("none.xml")));
		}

		[Fact]
		public void ScreenDrawsBackgroundImageZoneTextAndTransition(){
			string bg = Bitmap("bg.bmp", new Color[,]{{Color.White}});
			string output = Build("<image id=\"bg\" source=\"" + bg + "\"/>"
				+ "<action id=\"1\"><display source=\"bg\"/><img source=\"bg\" x=\"10\" y=\"20\"/>"
				+ "<text str=\"Hello\" x=\"40\" y=\"40\" color=\"White\"/><transition button=\"Start\" next=\"2\"/></action>"
				+ "<action id=\"2\"><display bgcolor=\"White\"/></action>");
			Assert.Contains("Parsing ok.", output);
			Assert.Contains("Code ok.", output);
			string c = CFile();
			Assert.Contains("	image = __bg_Pic;", c);
			Assert.Contains("			fb[x+offset] = *(image++);", c);
			Assert.Contains("	offset = 20*SCREEN_WIDTH;", c);
			// A 1x1 image placed at x=10, y=20 gives loop bounds 20+1 and 10+1, position plus
			// image size.
			Assert.Contains("	for(y=20; y<20+1; y++){", c);
			Assert.Contains("		for(x=10; x<10+1; x++)", c);
			Assert.Contains("	DEBUG_InitText((u32*)fb, 0xFF80FF80);", c);
			Assert.Contains("	DEBUG_Print(40, 40, \"Hello\");", c);
			// A transition becomes a pad check that ends the wait loop and sets nextStep to the
			// target action's function.
			Assert.Contains("		if(Pad.Digital.Start){" + Environment.NewLine + "			endWhile = 0;" + Environment.NewLine + "			nextStep = __2;", c);
			Assert.Contains("			fb[x+offset] = 0xFF80FF80;", c);
		}

		[Fact]
		public void MenuListMovesSelectionAndConfirms(){
			Build("<action id=\"1\"><display bgcolor=\"Black\"/><list x=\"30\" y=\"100\" button=\"A\" color=\"White\" selected=\"Red\">"
				+ "<item str=\"Play\" next=\"2\"/><item str=\"Quit\" next=\"3\"/></list></action>"
				+ "<action id=\"2\"><display bgcolor=\"Blue\"/></action><action id=\"3\"><display bgcolor=\"Red\"/></action>");
			string c = CFile();
			Assert.Contains("	DEBUG_InitText((u32*)fb, ((position==0)?0x4C544CFF:0xFF80FF80));" + Environment.NewLine + "	DEBUG_Print(30, 100, \"Play\");", c);
			// The second item is drawn 20 pixels below the first (y 100 then 120), and Down stops
			// at position 1, the last item index.
			Assert.Contains("	DEBUG_InitText((u32*)fb, ((position==1)?0x4C544CFF:0xFF80FF80));" + Environment.NewLine + "	DEBUG_Print(30, 120, \"Quit\");", c);
			Assert.Contains("		if(Pad.Digital.Up && position > 0){", c);
			Assert.Contains("		if(Pad.Digital.Down && position < 1){", c);
			Assert.Contains("		if(Pad.Digital.A){", c);
			// Confirming picks nextStep by position and then sets position back to 0.
			Assert.Contains("			if(position == 0) nextStep = __2;" + Environment.NewLine + "			if(position == 1) nextStep = __3;" + Environment.NewLine + "			position = 0;", c);
		}

		[Fact]
		public void BitmapBecomesArrayRowByRow(){
			string pic = Bitmap("pic.bmp", new Color[,]{{Color.White, Color.Red}, {Color.Black, Color.Blue}});
			Build("<image id=\"pic\" source=\"" + pic + "\"/><action id=\"1\"><display source=\"pic\"/></action>");
			// Pixels are written row by row, with the values of one row on one line and no comma
			// after the last value.
			Assert.Contains("u32 __pic_Pic[]={" + Environment.NewLine + "0xFF80FF80,0x4C544CFF," + Environment.NewLine + "0x00800080,0x1CFF1C6B" + Environment.NewLine + "};", CFile());
		}

		[Fact]
		public void ProgramFrameDeclaresEveryActionAndStartsInit(){
			Build("<action id=\"1\"><display bgcolor=\"Black\"/></action><action id=\"7\"><display bgcolor=\"Black\"/></action>", "7");
			string c = CFile();
			Assert.StartsWith("#include \"lib/mygcn.h\"", c);
			Assert.Contains("void __1();", c);
			Assert.Contains("void __7();", c);
			Assert.Contains("void __1(){", c);
			// init="7" makes main start at __7 even though action 1 is declared first.
			Assert.Contains("int main(){" + Environment.NewLine + "nextStep = __7; ", c);
			// Forward declarations must come before the function bodies in the C file.
			Assert.True(c.IndexOf("void __1();") < c.IndexOf("void __1(){"));
		}

		[Fact]
		public void BatchFileCompilesTheCFile(){
			Assert.Contains("MakeFile ok.", Build("<action id=\"1\"><display bgcolor=\"Black\"/></action>"));
			string bat = File.ReadAllText(In("game_MakeMe.bat"));
			// PROGNAME is the output path without its .dol extension.
			Assert.Contains("SET PROGNAME=" + In("game"), bat);
			Assert.Contains("crt0.s " + In("game.c") + " lib/pad.c", bat);
			Assert.Contains("bin\\doltool -d %PROGNAME%.elf", bat);
		}

		[Fact]
		public void UnknownTagInActionIsRejectedBeforeCode(){
			string output = Build("<action id=\"1\"><sound/></action>");
			Assert.Contains("Error: Invalid XML file", output);
			Assert.Contains("Tag \"sound\" was unexpected.", output);
			Assert.DoesNotContain("Parsing ok.", output);
			// The error stops the run before any C file is written.
			Assert.False(File.Exists(In("game.c")));
		}

		[Fact]
		public void DisplayFallsBackToBgcolorOnlyForUnknownSource(){
			string bg = Bitmap("bg.bmp", new Color[,]{{Color.White}});
			Build("<image id=\"bg\" source=\"" + bg + "\"/><action id=\"1\"><display source=\"nope\" bgcolor=\"Blue\"/></action>"
				+ "<action id=\"2\"><display source=\"bg\" bgcolor=\"Blue\"/></action>");
			string c = CFile();
			Assert.DoesNotContain("__nope_Pic", c);
			// An unknown image id falls back to filling the whole screen with bgcolor and never
			// refers to the missing array.
			Assert.Contains("void __1(){" + Environment.NewLine + "	int x, y, offset, endWhile;" + Environment.NewLine + "	u32* image;" + Environment.NewLine + "	offset = 0;" + Environment.NewLine + "	for(y=0; y<SCREEN_HEIGHT; y++){" + Environment.NewLine + "		for(x=0; x<SCREEN_WIDTH; x++)" + Environment.NewLine + "			fb[x+offset] = 0x1CFF1C6B;", c);
			// A known image id is drawn and the bgcolor is not used.
			Assert.Contains("void __2(){" + Environment.NewLine + "	int x, y, offset, endWhile;" + Environment.NewLine + "	u32* image;" + Environment.NewLine + "	offset = 0;" + Environment.NewLine + "	image = __bg_Pic;", c);
		}

		[Fact]
		public void RootIsTheDocumentElement(){
			Assert.Contains("Parsing ok.", Build("<action id=\"1\"><display bgcolor=\"Blue\"/></action>", declaration: ""));
			Assert.Contains("void __1(){", CFile());
			Assert.Contains("Parsing ok.", Build("<action id=\"1\"><display bgcolor=\"Blue\"/></action>", declaration: "<?xml version=\"1.0\"?><!-- menu -->"));
			File.WriteAllText(In("build.xml"), "<dolx output=\"a.dol\" c=\"a.c\" init=\"1\"/>");
			// A root element other than dol is rejected with this message.
			Assert.Contains("Tag \"dol\" was expected.", Main(In("build.xml")));
		}

		[Fact]
		public void SecondTransitionOnSameButtonKeepsFirst(){
			// Both transitions use button B; only the first one appears in the generated code.
			Build("<action id=\"1\"><display bgcolor=\"Black\"/><transition button=\"B\" next=\"2\"/><transition button=\"B\" next=\"3\"/></action>");
			string c = CFile();
			Assert.Contains("nextStep = __2;", c);
			Assert.DoesNotContain("nextStep = __3;", c);
		}

		[Fact]
		public void ColorConversionGivesYCbYCrAndClamps(){
			Assert.Equal("0xFF80FF80", Util.ToYCbYCr(Color.White));
			Assert.Equal("0x4C544CFF", Util.ToYCbYCr(Color.Red));
		}
	}
}
