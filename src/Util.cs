/*
 * Static helpers that write the fixed parts of the generated C program and the build script, and
 * that convert colours to the packed word format used in the frame buffer. Main calls the Write
 * methods in a set order: header, reset, sdload and globals, then the generated code, then main.
 */
using System.IO;
using System.Drawing;

namespace EasyDolMaker{
	public class Util{
		
		public static void WriteDefine(StreamWriter oFileSourceWriter){
			oFileSourceWriter.WriteLine("#include \"lib/mygcn.h\"");
			oFileSourceWriter.WriteLine("#define SCREEN_WIDTH 320");
			oFileSourceWriter.WriteLine("#define SCREEN_HEIGHT 480");
			oFileSourceWriter.WriteLine("");
		}
		
		/// <summary>
		/// Targets are written as __ plus the next attribute, so a transition whose next is reset
		/// or sdload jumps to these helpers.
		/// </summary>
		public static void WriteResetFunction(StreamWriter oFileSourceWriter){
			
			// Reset
			oFileSourceWriter.WriteLine("void __reset(){");
			oFileSourceWriter.WriteLine("	SYS_RESTART");
			oFileSourceWriter.WriteLine("}");
		}
		
		public static void WriteSDLoadFunction(StreamWriter oFileSourceWriter){
			
			// SDLoad
			oFileSourceWriter.WriteLine("void __sdload(){");
			oFileSourceWriter.WriteLine("	asm (\"lis 3, 0x8000\");");
			oFileSourceWriter.WriteLine("	asm (\"ori 3, 3, 0x1800\");");
			oFileSourceWriter.WriteLine("	asm (\"mtlr 3\");");
			oFileSourceWriter.WriteLine("	asm (\"blr\");");
			oFileSourceWriter.WriteLine("}");
		}
		
		/// <summary>
		/// These globals are shared by every generated action: fb is the draw target, nextStep the
		/// next action to run, Pad the polled input and position the current list highlight.
		/// </summary>
		public static void WriteGlobalVar(StreamWriter oFileSourceWriter){
			
			oFileSourceWriter.WriteLine("u32* fb = (u32*)0xC0500000;");
			oFileSourceWriter.WriteLine("void (*nextStep)(); ");
			oFileSourceWriter.WriteLine("PAD Pad;");
			oFileSourceWriter.WriteLine("int position = 0;");
			
			oFileSourceWriter.WriteLine("");
		}
		
		public static void WriteMainFunction(StreamWriter oFileSourceWriter, string sInitialActionId){
			
			// initialisation
			oFileSourceWriter.WriteLine("int main(){");
			oFileSourceWriter.WriteLine("nextStep = __" + sInitialActionId + "; ");
			oFileSourceWriter.WriteLine("	VIDEO_Init(VIDEO_640X480_NTSC_YUV16);");
			oFileSourceWriter.WriteLine("	VIDEO_SetFrameBuffer (VIDEO_FRAMEBUFFER_BOTH,(u32)fb);");
			// Each action function returns after one handled input, and this loop calls whatever
			// it left in nextStep.
			oFileSourceWriter.WriteLine("	while(true) nextStep();");
			oFileSourceWriter.WriteLine("}");
		}
		
		/// <summary>
		/// Compiles the generated source with the bundled library files into an ELF, which doltool
		/// then converts; the ELF is deleted at the end either way.
		/// </summary>
		public static void WriteMakeFile(StreamWriter oFileBatchWriter, string sProgName, string sSourceFileName){
			
			oFileBatchWriter.WriteLine("@ECHO OFF");
			oFileBatchWriter.WriteLine("SET PROGNAME=" + sProgName);
			oFileBatchWriter.WriteLine("");
			oFileBatchWriter.WriteLine("echo Compilation...");
			oFileBatchWriter.WriteLine("echo.");
			oFileBatchWriter.WriteLine("");
			
			oFileBatchWriter.WriteLine("bin\\powerpc-eabi-elf-gcc -o %PROGNAME%.elf -Wl,-Ttext,0x80003100 -o %PROGNAME%.elf crt0.s " + sSourceFileName + " lib/pad.c lib/video.c lib/render.c lib/audio.c lib/color.c lib/debug.c lib/dvd.c lib/interrupt.c lib/random.c lib/memcard.c lib/memory.c lib/strings.c lib/system.c lib/serial.c");
			
			oFileBatchWriter.WriteLine("if ERRORLEVEL==1 goto error");
			oFileBatchWriter.WriteLine("");
			oFileBatchWriter.WriteLine("bin\\doltool -d %PROGNAME%.elf");
			oFileBatchWriter.WriteLine("if ERRORLEVEL==1 goto error");
			oFileBatchWriter.WriteLine("");
			oFileBatchWriter.WriteLine("goto end");
			oFileBatchWriter.WriteLine("");
			oFileBatchWriter.WriteLine(":error");
			oFileBatchWriter.WriteLine("echo [FATAL ERROR]");
			oFileBatchWriter.WriteLine("");
			oFileBatchWriter.WriteLine(":end");
			oFileBatchWriter.WriteLine("del /Q %PROGNAME%.elf");
			oFileBatchWriter.WriteLine("pause");
			oFileBatchWriter.WriteLine("");
		}
		
		public static string ToYCbYCr(Color col){
			
			byte y, cb, cr; uint color32;
			
			// Weighted sums scaled by 256; Cb and Cr add 32768, so the shift yields an offset of
			// 128. White (255,255,255) gives Y=255, Cb=128 and Cr=128, packed as 0xFF80FF80; black
			// gives 0x00800080.
			int tmpY = (  77 * col.R + 150 * col.G +  29 * col.B     ) >> 8;
			int tmpCb= ( - 44 * col.R -  87 * col.G + 131 * col.B +32768 )>> 8;
			int tmpCr= ( 131 * col.R - 110 * col.G -  21 * col.B +32768 )>> 8;
			
			// Results are clamped to 0..255 before packing into bytes.
			y  = (byte)( ( tmpY > 0x00FF ) ? 0x00FF : ( ( tmpY < 0 ) ? 0x0000 : tmpY ) );
			cb = (byte)( ( tmpCb> 0x00FF ) ? 0x00FF : ( ( tmpCb< 0 ) ? 0x0000 : tmpCb));
			cr = (byte)( ( tmpCr> 0x00FF ) ? 0x00FF : ( ( tmpCr< 0 ) ? 0x0000 : tmpCr));
			
			// The luma byte is written twice, in Y Cb Y Cr order.
			color32 = ( ((uint)y) << 24 | ((uint)cb) << 16 | ((uint)y) << 8 | ((uint)cr));
			
			return "0x" + color32.ToString("X8");
			
		}
		
		
		public static string ToYCbYCr(string sColorName){
				
			return ToYCbYCr(Color.FromName(sColorName));
		}
		
	}
}
