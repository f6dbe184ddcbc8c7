/*
 * Wraps a loaded bitmap under an id and writes it as a C u32 array named __<id>_Pic, one converted
 * pixel per entry in row-major order. The copy constructor shares the same Bitmap and adds a
 * placement for image zones.
 */
using System.IO;
using System.Drawing;

namespace EasyDolMaker{
	public class RawImage{

		public string Id;
		public Bitmap bmp;
		public string Abs, Ord;

		public int Width{
			get{
				return bmp.Width;
			}
		}
		
		public int Height{
			get{
				return bmp.Height;
			}
		}

		public RawImage(string id, string path){
			Id = id;
			bmp = new Bitmap(path);
		}

		public RawImage(RawImage oRaw, string xPos, string yPos){
			Id = oRaw.Id;
			bmp = oRaw.bmp;

			Abs = xPos;
			Ord = yPos;
		}

		public void getCCode(StreamWriter c){
			
			c.WriteLine("u32 __" + Id + "_Pic[]={");
			for(int y=0; y<bmp.Height-1; y++){
				for(int x=0; x<bmp.Width; x++){
					c.Write(Util.ToYCbYCr(bmp.GetPixel(x, y)) + ",");
				}
				c.WriteLine("");
			}
			
			// The last row is written separately so the final pixel has no trailing comma.
			int yMax = bmp.Height -1;
			
			for(int x=0; x<bmp.Width-1; x++){
				c.Write(Util.ToYCbYCr(bmp.GetPixel(x, yMax)) + ",");
			}
			
			c.WriteLine(Util.ToYCbYCr(bmp.GetPixel(bmp.Width-1, bmp.Height-1)));
			
			c.WriteLine("};");
		}
	}
}
