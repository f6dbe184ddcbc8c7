using System.IO;

namespace EasyDolMaker{
	/// <summary>
	/// Draws one fixed string at a given position in a named color.
	/// </summary>
	public class DebugText{
		
		private string couleurTexte, texte;
		private string Xposition, Yposition;
		
		public DebugText(string text, string x, string y, string couleur){
			texte = text;
			Xposition = x;
			Yposition = y;
			couleurTexte = couleur;
		}
		
		public void getCCode(StreamWriter c){
			c.WriteLine("	DEBUG_InitText((u32*)fb, " + Util.ToYCbYCr(couleurTexte) + ");");
			// Backslashes and quotes are escaped, so the C string prints the text as written.
			c.WriteLine("	DEBUG_Print(" + Xposition + ", " + Yposition + ", \"" + texte.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");");			
		}
	}
}
