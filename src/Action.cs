/*
 * Holds one screen of the generated program and writes it as a C function named __ plus the action
 * id. The parser fills it with a background, image zones, texts, an optional list and button
 * transitions. getCSpec emits the prototype and getCCode the body. That body draws everything into
 * fb, then polls the pad until a transition or the list ends the loop, leaving nextStep for main
 * to call.
 */
using System;
using System.Collections;
using System.IO;

namespace EasyDolMaker{
	
	public class Action{
		
		private int iId;
		private string sBackgroundId;
		private string sBackgroundColor;
		/// <summary>
		/// Maps a pad button name to the next target id; both are pasted verbatim into the C
		/// output, so the button must name a field of Pad.Digital.
		/// </summary>
		private Hashtable oListeTransitions;
		private ArrayList oListeText;
		private ListItem oListeItem;
		public ArrayList oListeImageZones;
		
		public int Id{
			get{
				return iId;
			}
		}
		
		public string BackgroundId{
			set{
				sBackgroundId = value;
			}
		}
		
		public string BackgroundColor{
			set{
				sBackgroundColor = value;
			}
		}
		
		public ListItem ListeItem{
			set{
				oListeItem = value;
			}
		}
		
		
		public Action(int id){
			iId = id;
			oListeTransitions = new Hashtable();
			oListeText = new ArrayList();
			oListeImageZones = new ArrayList();
		}
		
		public void addImageZone(RawImage img, string xPos, string yPos){
			oListeImageZones.Add(new RawImage(img, xPos, yPos));
		}
		
		public void addText(string text, string x, string y, string couleur){
			oListeText.Add(new DebugText(text, x, y, couleur));
		}
		
		/// <summary>
		/// Keeps the first target for a button: a second transition on the same button returns
		/// false and is not stored.
		/// </summary>
		public bool addTransition(string button, string idNext){
				if(oListeTransitions.ContainsKey(button)){
						return false;
				}

				oListeTransitions.Add(button, idNext);
				return true;
		}
		
		
		public void getCCode(StreamWriter c){
			c.WriteLine("void __" + iId.ToString() + "(){");
			
			// Variables
			c.WriteLine("	int x, y, offset, endWhile;");
			c.WriteLine("	u32* image;");

			// Background
			c.WriteLine("	offset = 0;");

			// When both a background image and a colour were set, the image wins, here and in the
			// loop below.
			if(sBackgroundId != null){
				c.WriteLine("	image = __" + sBackgroundId + "_Pic;");
			}

			c.WriteLine("	for(y=0; y<SCREEN_HEIGHT; y++){");
			c.WriteLine("		for(x=0; x<SCREEN_WIDTH; x++)");

			if(sBackgroundId != null){
				c.WriteLine("			fb[x+offset] = *(image++);");
			}else{
				c.WriteLine("			fb[x+offset] = " + Util.ToYCbYCr(sBackgroundColor) + ";");
			}

			c.WriteLine("		offset += SCREEN_WIDTH;");
			c.WriteLine("	}");

			// Image Sources
			for(int i=0; i<oListeImageZones.Count; i++){
				RawImage img = (RawImage)oListeImageZones[i];

				c.WriteLine("	image = __" + img.Id + "_Pic;");
				// Example: a 50x30 zone at x=10, y=20 starts offset at 20*SCREEN_WIDTH and fills
				// rows 20..49, columns 10..59. It reads the pixel array in order, which matches
				// the row-major layout RawImage writes.
				c.WriteLine("	offset = " + img.Ord + "*SCREEN_WIDTH;");
				c.WriteLine("	for(y=" + img.Ord + "; y<" + img.Ord + "+" + img.Height + "; y++){");
				c.WriteLine("		for(x=" + img.Abs + "; x<" + img.Abs + "+" + img.Width + "; x++)");
				c.WriteLine("			fb[x+offset] = *(image++);");
				c.WriteLine("		offset += SCREEN_WIDTH;");
				c.WriteLine("	}");
			}

			// Texte
			for(int i=0; i<oListeText.Count; i++){
				((DebugText)oListeText[i]).getCCode(c);
			}

			// Texte d'item de liste
			if(oListeItem != null){
				oListeItem.getCCodeText(c);
			}
			
			c.WriteLine("	endWhile = 1;");
			c.WriteLine("	while(endWhile){");		
			c.WriteLine("		PAD_ReadState(&Pad, PAD_CHANNEL_0);");
			
			foreach (string key in oListeTransitions.Keys){
				c.WriteLine("		if(Pad.Digital." + key + "){");
				c.WriteLine("			endWhile = 0;");
				c.WriteLine("			nextStep = __" + oListeTransitions[key].ToString() + ";");
				c.WriteLine("		}");
			}

			if(oListeItem != null){
				oListeItem.getCCodeLogic(c);
			}
			
			c.WriteLine("	}");
			
			
			
			
			c.WriteLine("}" + Environment.NewLine);
		}
		
		public void getCSpec(StreamWriter oFileSourceWriter){

			oFileSourceWriter.WriteLine("void __" + iId.ToString() + "();");
		}
	}
	
}
