/*
 * Command-line entry point that turns one XML build description into a C source file and a batch
 * script that compiles it, then launches that script. Parsing fills two shared static tables,
 * images and actions, keyed by their id strings. Generation then walks those tables, writing
 * prototypes, image arrays and action functions between the fixed header and the main emitted by
 * Util. Each stage prints a status line and stops at its first exception, so a later stage runs
 * only when the earlier ones succeeded.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace EasyDolMaker{
	class EasyDolMaker{
		// Constants
		public const string tagDol = "dol";
		public const string tagAction = "action";
		public const string tagImage = "image";
		public const string tagDisplay = "display";
		public const string tagTransition = "transition";
		public const string tagText = "text";
		public const string tagList = "list";
		public const string tagItem = "item";
		public const string tagImageZone = "img";
		public const string attDolOutput = "output";
		public const string attCOutput = "c";
		public const string attInitAction = "init";
		public const string attActionId = "id";
		public const string attImageId = "id";
		public const string attImageSource = "source";
		public const string attDisplaySource = "source";
		public const string attDisplayBGColor = "bgcolor";
		public const string attTransitionButton = "button";
		public const string attTransitionNext = "next";
		public const string attTextStr = "str";
		public const string attTextColor = "color";
		public const string attTextAbs = "x";
		public const string attTextOrd = "y";
		public const string attListColor = "color";
		public const string attListSelectedColor = "selected";
		public const string attListButton = "button";
		public const string attListAbs = "x";
		public const string attListOrd = "y";
		public const string attItemStr = "str";
		public const string attItemNext = "next";
		public const string attImageZoneSource = "source";
		public const string attImageZoneAbs = "x";
		public const string attImageZoneOrd = "y";
		
		// Attributs Globaux
		static string sDolName;
		static string sCSourceFileName;
		static string sInitialActionId;
		/// <summary>
		/// Keyed by the id string; Hashtable enumeration order is unspecified, so the order of the
		/// generated functions need not follow the XML.
		/// </summary>
		static Hashtable oListActions;
		/// <summary>
		/// Filled while parsing. Display and img tags look images up here, so an image must be
		/// declared in the XML before the actions that use it.
		/// </summary>
		static Hashtable oListImages;
		static string sXmlFileName;
		static XmlDocument oXmlDoc;
		static StreamWriter  oFileSourceWriter;
		static StreamWriter  oFileBatchWriter;
		
		[STAThread]
		static void Main(string[] args){
			
			// Runs before the argument check, so the banner prints even on a usage error.
			Init();
			
			// Check params
			if(args.Length != 1){
				Console.WriteLine("Use: EasyDolMaker.exe <build.xml>");
				return;
			}
			
			sXmlFileName = args[0];
			
			if(!File.Exists(sXmlFileName)){
				Console.WriteLine("Error: file " + sXmlFileName + " not found.");
				return;
			}
			
			try{
				oXmlDoc.Load(sXmlFileName);
				// A missing required attribute surfaces as a NullReferenceException from .Value on
				// a null attribute. Like any parse failure, it is reported here as invalid XML.
				xmlParser(oXmlDoc);
			}catch(Exception e){
				Console.WriteLine("Error: Invalid XML file");
				Console.WriteLine(e.Message);
				return;
			}
			
			Console.WriteLine("Parsing ok.");
				
			// Generate C code
			try{
				oFileSourceWriter = new StreamWriter(sCSourceFileName);
				
				Util.WriteDefine(oFileSourceWriter);
				Util.WriteResetFunction(oFileSourceWriter);
				Util.WriteSDLoadFunction(oFileSourceWriter);
				Util.WriteGlobalVar(oFileSourceWriter);
				
				// Prototypes come first so an action's nextStep assignments can name actions
				// defined later in the file. Image arrays precede the action bodies that reference
				// __<id>_Pic.
				WriteActionsSpecs();
				WriteImagesCode();
				WriteActionsCode();
				
				Util.WriteMainFunction(oFileSourceWriter, sInitialActionId);
				
				oFileSourceWriter.Close();
				
			}catch(Exception e){
				Console.WriteLine("Error during C Code generation");
				Console.WriteLine(e.Message);
				return;
			}
			
			Console.WriteLine("Code ok.");
			
			// Make Makefile
			try{
				
				// Strips the last four characters of the output name, e.g. "game.dol" gives
				// game_MakeMe.bat. A name shorter than four characters throws and is reported
				// below.
				oFileBatchWriter = new StreamWriter(sDolName.Substring(0, sDolName.Length-4) + "_MakeMe.bat");
				
				Util.WriteMakeFile(oFileBatchWriter, sDolName.Substring(0, sDolName.Length-4), sCSourceFileName);
				
				oFileBatchWriter.Close();
				
			}catch(Exception e){
				Console.WriteLine("Error during MakeFile generation");
				Console.WriteLine(e.Message);
				return;
			}
			
			Console.WriteLine("MakeFile ok.");
			
			// Compile
			try{
				// Starts the batch file without waiting for it, so "Compilation launched" does not
				// mean the build succeeded.
				System.Diagnostics.Process.Start(sDolName.Substring(0, sDolName.Length-4) + "_MakeMe.bat");	
			}catch(Exception e){
				
				Console.WriteLine("Error during compilation");
				Console.WriteLine(e.Message);
				return;
			}
			
			Console.WriteLine("Compilation launched.");
			return;
		}
		
		static void xmlParser(XmlDocument xmlDoc){
			
			XmlNode noeudRacine = xmlDoc.DocumentElement;
			
			// The root name is compared case-insensitively; its output, c and init attributes are
			// all required.
			if(!noeudRacine.Name.ToLower().Equals(tagDol)){
				throw(new Exception("Tag \"dol\" was expected."));
			}
			
			sDolName = noeudRacine.Attributes[attDolOutput].Value;
			sCSourceFileName = noeudRacine.Attributes[attCOutput].Value;
			sInitialActionId = noeudRacine.Attributes[attInitAction].Value;
			
			// Scan action descriptors
			foreach(XmlNode noeudFils in noeudRacine.ChildNodes){
				
				if(noeudFils.NodeType != XmlNodeType.Element){
					continue;
				}
				
				switch(noeudFils.Name.ToLower()){
					
					case tagAction:
						
						addNewAction(noeudFils);
						break;
						
					case tagImage:
						
						addNewImage(noeudFils);
						break;
						
					// Any other element under the root aborts parsing; text and comment nodes are
					// skipped above.
					default:
						throw(new Exception("Tag \"action\" was expected."));		
				}
			}
		}	
		
		static void addNewAction(XmlNode actionNode){
			
			bool backgroundSet;
			
			// Action setting
			int intId = int.Parse(actionNode.Attributes[attActionId].Value);
			
			Action oAct = new Action(intId);
			
			// Parsing
			foreach(XmlNode noeudFils in actionNode){
				
				if(noeudFils.NodeType != XmlNodeType.Element){
					continue;
				}
				
				switch(noeudFils.Name.ToLower()){
					
					case tagDisplay:
						
						// Tries the image source first. A missing source attribute or an id not in
						// oListImages is swallowed and falls through to bgcolor, and the tag fails
						// only when bgcolor is also missing.
						backgroundSet = false;
						
						try{							
							if(!oListImages.ContainsKey(noeudFils.Attributes[attDisplaySource].Value)){
								throw(new Exception());
							}
							oAct.BackgroundId = noeudFils.Attributes[attDisplaySource].Value;
							backgroundSet = true;
						}catch(Exception){
							
						}
						
						try{
							if(!backgroundSet){							
								oAct.BackgroundColor = noeudFils.Attributes[attDisplayBGColor].Value;
								backgroundSet = true;
							}
							
						}catch(Exception){
							throw(new Exception("Error: Display source or color is invalid."));
						}
						break;
						
					case tagTransition:
						
						oAct.addTransition(noeudFils.Attributes[attTransitionButton].Value, noeudFils.Attributes[attTransitionNext].Value);
						break;
						
					case tagText:
						
						string str = noeudFils.Attributes[attTextStr].Value;
						string x = noeudFils.Attributes[attTextAbs].Value;
						string y = noeudFils.Attributes[attTextOrd].Value;
						string color = noeudFils.Attributes[attTextColor].Value;
						
						oAct.addText(str, x, y, color);
						
						break;
						
					case tagList:

						addList(oAct, noeudFils);
						break;
					
					case tagImageZone:
						// A source id not yet in oListImages yields null, which makes the copy
						// constructor throw and aborts parsing.
						oAct.addImageZone((RawImage)oListImages[noeudFils.Attributes[attImageZoneSource].Value], noeudFils.Attributes[attImageZoneAbs].Value, noeudFils.Attributes[attImageZoneOrd].Value);
						break;
						
					default:
						throw(new Exception("Tag \"" + noeudFils.Name.ToLower() + "\" was unexpected."));
				}
			}
			
			// A duplicate action id makes Hashtable.Add throw, aborting parsing.
			oListActions.Add(intId.ToString(), oAct);
			
		}
		
		static void addNewImage(XmlNode noeudImage){
			
			// The Bitmap is loaded from the source path here, during parsing; an unreadable file
			// or a repeated id throws.
			oListImages.Add(noeudImage.Attributes[attImageId].Value,  new RawImage(noeudImage.Attributes[attImageId].Value, noeudImage.Attributes[attImageSource].Value));
		}
		
		
		static void addList(Action oAct, XmlNode noeudList){
			
			// Créé un item à partir de la balise list
			ListItem oList = new ListItem(noeudList.Attributes[attListAbs].Value, noeudList.Attributes[attListOrd].Value, noeudList.Attributes[attListButton].Value, noeudList.Attributes[attListColor].Value, noeudList.Attributes[attListSelectedColor].Value);
			
			// Ajoute les enfants de la liste
			foreach(XmlNode noeudFils in noeudList){

				if(noeudFils.NodeType != XmlNodeType.Element){
					continue;
				}

				// Only item children are allowed. Each one adds a label and its target in order,
				// which fixes its index in the generated list.
				if(noeudFils.Name.ToLower() == tagItem){
					
						// Ajoute un item à la liste
						oList.AddItem(noeudFils.Attributes[attItemStr].Value, noeudFils.Attributes[attItemNext].Value);
						
						continue;
				}
				
				throw(new Exception("Tag " + noeudFils.Name + " was unexpected."));
			}

			// Associe la liste à l'action
			oAct.ListeItem = oList;
		}
		
		static void Init(){
			oListActions = new Hashtable();
			oListImages = new Hashtable();
			oXmlDoc = new XmlDocument();
			// Without a resolver, the document loader does not fetch external resources such as
			// DTDs referenced by the XML.
			oXmlDoc.XmlResolver = null;
			Console.WriteLine("EasyDolMaker by Marc Lenoir");
			Console.WriteLine("Contact: www.contact.example");
			Console.WriteLine("");
		}
		
		static void WriteActionsSpecs(){
			
			foreach (Action a in oListActions.Values){
				a.getCSpec(oFileSourceWriter);
			}
		}
		static void WriteImagesCode(){
			
			foreach (RawImage img in oListImages.Values){
				img.getCCode(oFileSourceWriter);
			}
		}
		static void WriteActionsCode(){
			
			foreach (Action a in oListActions.Values){
				a.getCCode(oFileSourceWriter);
			}
		}
		
	}
}
