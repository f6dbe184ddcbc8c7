/*
 * Describes a vertical menu attached to an action and emits its C pieces. getCCodeText draws the
 * labels, highlighting the one whose index equals the generated global position. getCCodeLogic
 * adds the Up, Down and select handling inside the action's polling loop.
 */
using System.Collections;
using System.IO;

namespace EasyDolMaker{
	public class ListItem{
		
		private string	Xposition, Yposition,
						Button;
		
		private string	CouleurTexte, CouleurSelection;
		
		private ArrayList listeItem;
		private ArrayList listeNext;
		
		
		public ListItem(string x, string y, string button, string color, string colorSelected){
			Xposition = x;
			Yposition = y;
			Button = button;
			
			// Colours are converted once here, so these fields hold hex literals rather than
			// colour names.
			CouleurTexte = Util.ToYCbYCr(color);
			CouleurSelection = Util.ToYCbYCr(colorSelected);
			
			listeItem = new ArrayList();
			listeNext = new ArrayList();
		}
		
		public void AddItem(string text, string next){
			
			listeItem.Add(text);
			listeNext.Add(next);
		}
		
		public void getCCodeText(StreamWriter c){
			
			int actuelYposition = int.Parse(Yposition);
			
			for(int i=0; i<listeItem.Count; i++){
				
				c.WriteLine("	DEBUG_InitText((u32*)fb, ((position==" + i.ToString() + ")?" + CouleurSelection + ":" + CouleurTexte + "));");
				c.WriteLine("	DEBUG_Print(" + Xposition + ", " + actuelYposition + ", \"" + ((string)listeItem[i]).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");");			

				// Labels sit 20 units apart: y="100" places three items at 100, 120 and 140.
				actuelYposition += 20;
			}
		}
		
		public void getCCodeLogic(StreamWriter c){
			
			c.WriteLine("		if(Pad.Digital.Up && position > 0){");
			c.WriteLine("			int timeDelay;");
			c.WriteLine("			for(timeDelay=1; timeDelay<10000000; timeDelay++){}");
			// Moving only ends the loop without changing nextStep, so main calls the same action
			// again and it redraws with the new highlight.
			c.WriteLine("			endWhile = 0;");
			c.WriteLine("			position --;");
			c.WriteLine("		}");
			
			c.WriteLine("		if(Pad.Digital.Down && position < " + (listeItem.Count - 1) + "){");
			c.WriteLine("			int timeDelay;");
			c.WriteLine("			for(timeDelay=1; timeDelay<10000000; timeDelay++){}");
			c.WriteLine("			endWhile = 0;");
			c.WriteLine("			position ++;");
			c.WriteLine("		}");
			
			c.WriteLine("		if(Pad.Digital." + Button + "){");
			c.WriteLine("			endWhile = 0;");
			
			for(int i=0; i<listeItem.Count; i++){
				c.WriteLine("			if(position == " + i + ") nextStep = __" + listeNext[i] + ";");				
			}

			// position is one global shared by every list, so it is reset before leaving for the
			// next action.
			c.WriteLine("			position = 0;");
			c.WriteLine("		}");
		}
	}
}
