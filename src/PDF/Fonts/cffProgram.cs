using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
namespace Splash.PDF.Fonts {
internal class CFFProgram : FontProgram{
		private Font[] Fonts;
		private List<Routine> GlobalSubs;
		private static string[] StandardEncoding;
		private static string[] ExpertEncoding;
		private static readonly string[][] StandardCharsets;
		private static readonly OperatorSet TopDICTOperators;
		private static readonly OperatorSet CharStringOperators;
		private static readonly OperatorSet PrivateDICTOperators;
		private static bool DEBUGT1_T2;
		private Stack<int> SubroutineStack=new Stack<int>();
		private const int MaxSubroutineNesting=10; //Charstring subroutines may be nested at most 10 levels deep

		#region Constructors
		public CFFProgram(byte[] data){
			Data = data;
		}

		static CFFProgram(){
			StandardCharsets=new string[3][];
			DEBUGT1_T2=false;
			TopDICTOperators=new OperatorSet("TopDICT",true);
			CharStringOperators=new OperatorSet("T2CharString",false);
			PrivateDICTOperators=new OperatorSet("PrivateDICT",true);
			InitialiseOperators();
			//Load info for standard encodings
			NumberStandardStrings=391; //As defined in the CFF spec
			LoadStandardStrings();
			FillStandardEncodings();
		}
		#endregion
		#region Methods
		#region Top-level reading
		public override void Parse(){
			ReadHeader();
			var names=new List<string>();
			ReadINDEX((i,l)=>names.Add(ReadLimitedString(l)));
			Fonts=names.Cast<string>().Select(name=>new Font{Name=name}).ToArray();

			//Read the top-dictionaries
			ReadINDEX((i,l)=>Fonts[i].TopDICT=ReadDICT(Position+l,TopDICTOperators));

			//Read the local string table
			ReadLocalStrings();

			//Read the global subroutines
			GlobalSubs=new List<Routine>();
			ReadINDEX((i,l)=>GlobalSubs.Add(new Routine(Position,l)));

			//Using that, get all sorts of other values!
			for(int i=0;i<Fonts.Length;i++){
				var topdict=Fonts[i].TopDICT;

				//Encoding
				if(topdict.ContainsKey("Encoding")) Position=(int)topdict["Encoding"]; //0-1 are standard and expert encodings
				else Position=0;
				if(Position==0) Fonts[i].StandardEncodingUsed=StandardEncoding;
				else if(Position==1) Fonts[i].StandardEncodingUsed=ExpertEncoding;
				else Fonts[i].CustomEncoding=ReadEncodings();

				//Private DICT
				if(topdict.ContainsKey("Private")){
					object[] p=(object[])topdict["Private"];
					Position=(int)p[1];
					int end=(int)p[0]+(int)p[1];
					Fonts[i].PrivateDICT=ReadDICT(end,PrivateDICTOperators);

					if(Fonts[i].PrivateDICT.ContainsKey("Subrs")) {
						Fonts[i].SubRoutines=new List<Routine>();
						Position=(int)Fonts[i].PrivateDICT["Subrs"]+(int)p[1];
						ReadINDEX((i2,l)=>Fonts[i].SubRoutines.Add(new Routine(Position,l)));
					}
				}

				//CharStrings
				int charstringType=(int)topdict["CharstringType"];
				if(charstringType!=2) throw new InvalidOperationException($"CharstringType {charstringType} not supported in CFF");
				Position=(int)topdict["CharStrings"];
				List<Routine> aPositions=new List<Routine>();
				ReadINDEX((i2,l)=>aPositions.Add(new Routine(Position,l)));
				Fonts[i].CharStrings=aPositions.ToArray();

				// FD dictionaries (Font DICTs)
				if(topdict.ContainsKey("FDArray") && topdict.ContainsKey("FDSelect")){
					ReadFDPrivateDICTs(topdict,Fonts[i]);
				}

				//Charset
				Position=(int)topdict["charset"];
				if(Position<=2) Fonts[i].CharacterNames=GetStandardCharset(Position);
				else Fonts[i].CharacterNames=ReadCharset(Fonts[i].CharStrings.Count());
			}

			Parsed=true;
		}
		private void ReadHeader(){
			int pos=Position;
			ReadByte();
			ReadByte();
			int hdrSize=ReadByte();
			ReadByte(); //offSize
			Position=pos+hdrSize;
		}

		public int FontCount => Fonts.Count();
		public string Name(int fontIndex) => Fonts[fontIndex].Name;
		public int GlyphCount(int fontIndex) => Fonts[fontIndex].CharStrings.Length;
		#endregion
		#region Writing
		private void WriteHeader(){
			WriteByte(1);
			WriteByte(0);
			WriteByte(4);
			WriteByte(2); //offSize
		}
		public byte[] RawData => Data;

		public byte[] WriteAll(){
			foreach(var font in Fonts){
				if(font.CharacterNames!=null){
					foreach(string charname in font.CharacterNames) SIDForWriting(charname);//ensure those get into the string index, if they aren't already!
				}
				if(font.CharStrings!=null){
					//Ensure all routines have their data available
					FillAllRoutinesData(font.CharStrings);
				}
				FillAllRoutinesData(font.SubRoutines);
			}
			FillAllRoutinesData(GlobalSubs);

			Data=new byte[10000];
			Position=0;

			WriteHeader();

			WriteINDEX(Fonts.Count(),fn=>WriteLimitedString(Fonts[fn].Name));

			int[] topDICTPositions=new int[Fonts.Length];
			WriteINDEX(Fonts.Count(),i=>{
				topDICTPositions[i]=Position; //To write later


				var f=Fonts[i];

				//Write some items as dependent on the state we're now in
				if(f.CustomEncoding!=null) f.TopDICT["Encoding"]=0;
				else f.TopDICT.Remove("Encoding");

				if(f.PrivateDICT!=null) f.TopDICT["Private"]=new int[2];
				else if(f.FDPrivateDICTList!=null){
					f.TopDICT["FDArray"]=0;
					f.TopDICT["FDSelect"]=0;
				}
				if(f.SubRoutines!=null) f.PrivateDICT["Subrs"]=0;
				else f.PrivateDICT?.Remove("Subrs");
				f.TopDICT["CharStrings"]=0;
				if(f.CharacterNames!=null) f.TopDICT["charset"]=0;
				else f.TopDICT.Remove("charset");

				WriteDICT(Fonts[i].TopDICT,TopDICTOperators);
			});

			WriteLocalStrings();

			//Global subrs
			WriteINDEX(GlobalSubs.Count,fn=>GlobalSubs[fn].Write(this));

			//Now for each font, write out the other stuff
			for(int i=0;i<Fonts.Length;i++){
				var f=Fonts[i];

				if(f.CustomEncoding!=null){
					f.TopDICT["Encoding"]=Position;
					WriteEncoding(f.CustomEncoding);
				}

				if(f.PrivateDICT!=null){
					//Local subrs
					int privateDictStart=Position;
					if(f.SubRoutines!=null) {
						WriteINDEX(f.SubRoutines.Count,fn=>f.SubRoutines[fn].Write(this));
						f.PrivateDICT["Subrs"]=privateDictStart-Position; //The subroutines come before the Private DICT they are relative to
					}

					//The PrivateDICT then the top points to it
					privateDictStart=Position;
					WriteDICT(f.PrivateDICT,PrivateDICTOperators);
					f.TopDICT["Private"]=new[]{Position-privateDictStart,privateDictStart};
				}

				//FD dictionaries (Font DICTs)
				else if(f.FDPrivateDICTList!=null){
					//Each Font DICT in the FDArray gives the place of its Private DICT, written first
					var privates=new List<int[]>();
					foreach(var privateDICT in f.FDPrivateDICTList){
						int privateDictStart=Position;
						WriteDICT(privateDICT,PrivateDICTOperators);
						privates.Add(new[]{Position-privateDictStart,privateDictStart});
					}
					f.TopDICT["FDArray"]=Position;
					WriteINDEX(privates.Count,fn=>WriteDICT(new DICT(TopDICTOperators){{"Private",privates[fn]}},TopDICTOperators));

					//FDSelect
					f.TopDICT["FDSelect"]=Position;
					//We will use format 3
					WriteByte(3);
					int rangeCountPos=Position;
					WriteInt16(0); //the count of ranges, written once known
					ushort fds=0;
					int j=0;
					for(;j<f.FDPrivateDICTByChar.Length;fds++){
						int start=j++;
						int type=f.FDPrivateDICTByChar[start];
						while (j<f.FDPrivateDICTByChar.Length && f.FDPrivateDICTByChar[j]==type) j++;
						WriteInt16((short)start);
						WriteByte((byte)type);
					}
					WriteInt16((short)j);
					WriteUInt16At(fds, rangeCountPos);


				}

				//CharStrings
				f.TopDICT["CharStrings"]=Position;
				WriteINDEX(f.CharStrings.Count(),fn=>
					{
						f.CharStrings[fn].Write(this);
					});

				//Charset
				if(f.CharacterNames!=null){
					f.TopDICT["charset"]=Position;
					WriteCharset(f.CharacterNames);
				}
			}
			Array.Resize(ref Data,Position);

			//take another run through to put the topDICT offsets in
			for(int i=0;i<Fonts.Length;i++){
				Position=topDICTPositions[i];
				WriteDICT(Fonts[i].TopDICT,TopDICTOperators);
			}	

			return Data;
		}
		#endregion
		#region Subroutines
		private void ReadFDPrivateDICTs(DICT mainTop,Font font){
			//This is the procedure to read the Font DICTs which CID-keyed fonts can have,
			//each with its own Private DICT, selected per glyph
			Position=(int)mainTop.GetNumber("FDArray");
			var topDicts=new List<DICT>();
			ReadINDEX((index,length)=>topDicts.Add(ReadDICT(Position+length,TopDICTOperators,false)));
			font.FDPrivateDICTList=new List<DICT>();
			foreach(var t in topDicts){
				object[] p=(object[])t["Private"];
				Position=(int)p[1];
				int pEnd=(int)p[0]+(int)p[1];//Position is start, so we need to add p[1] offset to p[0] size
				font.FDPrivateDICTList.Add(ReadDICT(pEnd,PrivateDICTOperators));
				if(t.ContainsKey("FontMatrix")) font.TopDICT["FontMatrix"]=t["FontMatrix"];
			}
			if(font.FDPrivateDICTList.Count==1){
				//just one? Then it's the plain Private DICT, and the font is written as one that is not CID-keyed
				font.PrivateDICT=font.FDPrivateDICTList[0];
				font.FDPrivateDICTList=null;
				foreach(var key in new[]{"ROS","FDArray","FDSelect"}) font.TopDICT.Remove(key);
				return;
			}

			//Read FDSELECT
			Position=(int)mainTop.GetNumber("FDSelect");
			byte fmt=ReadByte();
			int glyphs=font.CharStrings.Length;

			font.FDPrivateDICTByChar=new int[glyphs];
			switch(fmt){
				case 0: //simple
					for(int i=0;i<glyphs;i++){
						int num=ReadByte();
						font.FDPrivateDICTByChar[i]=num;
					}
					break;
				case 3://useful for us, merging ranges
					{
						int rangeCount=ReadInt16();
						int firstpos=ReadInt16();
						for(int i=0;i<rangeCount;i++){
							int num=ReadByte();
							int length=ReadInt16();
							for(int j=Math.Max(firstpos,0);j<length && j<glyphs;j++){
								font.FDPrivateDICTByChar[j]=num;
							}
							firstpos=length;
						}
						break;
					}
				default:
					Globals.NonFatalOperationalError($"Invalid FDSelect format {fmt}",true);
					font.PrivateDICT=font.FDPrivateDICTList[0];
					font.FDPrivateDICTList=null;
					break;
			}
		}
		private DICT PrivateDICTForGlyph(int glyphIndex){
			if(Fonts[0].FDPrivateDICTByChar==null) return Fonts[0].PrivateDICT;
			return Fonts[0].FDPrivateDICTList[Fonts[0].FDPrivateDICTByChar[glyphIndex]];
		}
		#endregion
		#region Low level reading functions

		private int ReadOffsetAt(int size,int position){//Used for getting INDEX offsets
			uint accumulate=Data[position++];
			for(;size>1;size--){
				accumulate<<=8;
				accumulate+=Data[position++];
			}
			return (int)accumulate;
		}
		private void ReadINDEX(ReadIndexElement fnElement){
			int count=ReadInt16();
			if(count==0) return; //special termination case

			int size=ReadByte();
			int firstOffsetPosition=Position;
			var nextIntendedPosition=(Position+(count+1)*size)-1; //allowing for zero based

			int off1=ReadOffsetAt(size,firstOffsetPosition);
			for(int i=0;i<count;i++){
				int thisoffset=off1;
				off1=ReadOffsetAt(size,firstOffsetPosition+(i+1)*size);
				Position=nextIntendedPosition+thisoffset; //-1 to allow for 1 byte as 1 not 0
				fnElement(i,off1-thisoffset);
			}
			Position=nextIntendedPosition+off1;//just for detecting badly formed pdfs
		}
		private string ReadLimitedString(int length){
			var s=new StringBuilder();
			for(;length>0;length--) s.Append((char)Data[Position++]);
			return s.ToString();
		}
		private void WriteINDEX(int count,WriteIndexElement fnWrite){
			WriteInt16((short)count);
			WriteByte(2); //offset size, always 2 for us!
			int firstOffset=Position;
			Position+=count*2+2;
			//Need to keep track of these positions
			int dataStart=Position-1; //offsets are from this
			for(int i=0;i<count;i++){
				WriteUInt16At((ushort)(Position-dataStart),firstOffset+i*2);
				fnWrite(i);
			}
			WriteUInt16At((ushort)(Position-dataStart),firstOffset+count*2);
		}
		private void WriteLimitedString(string s){
			WriteBytes(System.Text.Encoding.Default.GetBytes(s));
		}
//DICT format generic stuff
		/* To create new DICTs we can just write a dictionary of keys to values
		 * where the values are the conventional thing per type
		 */
		internal enum OperandTypes{
			boolean,
			number,
			SID,
			array,
			delta,
			indefinite
		}
		/* CFF defines a number of "string codes", and a separate string index has all the other strings
		 * that aren't in the fixed set of codes.
		 * For creating CFF files, we will just add to this string index as needed.
		 */
//Encodings

		private void WriteEncoding(byte[] encoding){
			WriteByte(0);//format 0
			WriteByte((byte)(encoding.Length-1)); //the codes of the glyphs after glyph 0, the notdef, which has none
			WriteBytes(encoding.Skip(1).ToArray());
		}
		private byte[] ReadEncodings(){
			List<byte> result=new List<byte>();
			int fmt=ReadByte();
			bool isSupplemental=(fmt&0x80)>0;
			if(isSupplemental) throw new NotImplementedException("Supplemental CCF encoding not supported");

			fmt&=0x7F; //remove any supplemental flag
			int no=ReadByte();
			result.Add(0); //this is, i think, a 'notdef'?
			if(fmt==0){
				//A list of glyph ids; so just read in those, they're the only place they appear
				for(int g=0;g<no;g++) result.Add(Data[Position++]);
				return result.ToArray();
			}
			if(fmt==1){ //a range format; read those, but we may need to do something to deal with multiple codes mapping to the same glyph id (which IS done in CCFF!)
				for(int i=0;i<no;i++){
					int thisBase=ReadByte();
					int fill=ReadByte();//number to fill for
					for(int j=0;j<=fill;j++)
						result.Add((byte)(thisBase+j));
				}
				return result.ToArray();
			}
			throw new InvalidOperationException("Invalid Encoding format code in CCF");
		}

		public byte[] GetReverseEncoding(){
			if(Fonts[0].CustomEncoding==null) return null; //Only custom encodings, for now
			byte[] result=new byte[256];
			var cf=Fonts[0].CustomEncoding;
			for(int i=0;i<cf.Length;i++) result[cf[i]]=(byte)i;
			return result;
		}

		public bool HasCustomEncoding=>Fonts[0].CustomEncoding!=null;

		private static void FillStandardEncodings(){//Only need to do each once
			StandardEncoding=new string[256];
			ExpertEncoding=new string[256];

			//Indices 32-126 are ascii
			for(int i=1;i<=95;i++) StandardEncoding[31+i]=StandardStrings[i];
			//For 161 to 255 we just generate it straight off the runs in the standard spec
			var sspace=new byte[]{161,162,163,164,165,166,167,168,169,170,171,172,173,174,175,
				177,178,179,180,182,183,184,185,186,187,188,189,191,193,194,195,196,197,
				198,199,200,202,203,205,206,207,208,225,227,232,233,234,235,241,245,248,
				249,250,251};
			for(int i=0;i<sspace.Length;i++) StandardEncoding[sspace[i]]=StandardStrings[i+96];

			//Expert however is manual
			using(var reader=new StringReader(Resources.AM.ExpertEncoding)){
				var line=reader.ReadLine();
				while(line!=null){
					string[] pieces=line.Split('\t');
					int code=int.Parse(pieces[0]);
					int ushere=int.Parse(pieces[1]);
					if(ushere>0) ExpertEncoding[code]=pieces[2]; //otherwise, it's a deprecation, so we would prefer to overwrite it in that case
					line=reader.ReadLine();
				}

			}
		}

//Fonts CCF section
		public string Weight{
			get{
				if(!Fonts[0].TopDICT.ContainsKey("Weight")) return "Regular";
				object val=Fonts[0].TopDICT["Weight"];
				if(val is int n) return LookupString(n);
				return val.ToString();
			}
		}

		public float ItalicAngle{
			get{
				if(!Fonts[0].TopDICT.ContainsKey("ItalicAngle")) return 0;
				return Convert.ToSingle(Fonts[0].TopDICT["ItalicAngle"]);
			}
		}
		public int[] BBox=>(int[])Fonts[0].TopDICT["FontBBox"];
		public int[] SideBearings{get;}

//Charset
		private List<string> LocalStrings;
		private static string[] StandardStrings; //Common strings shared between all CFF fonts
		private static readonly int NumberStandardStrings;
		private static Dictionary<string,int> StandardLookup;
		private Dictionary<string,int> LocalStringLookup;
		private void ReadLocalStrings(){
			LocalStrings=new List<string>();
			ReadINDEX((i,length)=>LocalStrings.Add(ReadLimitedString(length)));
			LocalStringLookup=new Dictionary<string,int>(); //For writing out again
			for(int i=0; i<LocalStrings.Count;i++){
				if(!LocalStringLookup.ContainsKey(LocalStrings[i])) //Don't really know why they'd be repeated, but anyway
					LocalStringLookup.Add(LocalStrings[i],i);
			}
		}
		private string LookupString(int SID){
			if(SID<NumberStandardStrings) return StandardStrings[SID];
			return LocalStrings[SID-NumberStandardStrings];
		}
		private static void LoadStandardStrings(){//We can load these once for the entire program
			//Reads a file that looks like: "0 .notdef" in each row
			StandardStrings=new string[NumberStandardStrings];
			StandardLookup=new Dictionary<string, int>();
			using(var reader=new StringReader(Resources.AM.CFFStandardStrings)){
				var line=reader.ReadLine();
				while(line!=null){
					string[] pieces=line.Split(new[]{' '},2);
					int index=int.Parse(pieces[0]);
					StandardStrings[index]=pieces[1];
					StandardLookup.Add(pieces[1],index);
					line=reader.ReadLine();
				}
			}
		}
		private int SIDForWriting(string s,bool canCreate=true){
			if(StandardLookup.ContainsKey(s)) return StandardLookup[s];
			if(!LocalStringLookup.ContainsKey(s)){
				if(!canCreate) throw new Exception("Cannot write string: not in string table");
				LocalStringLookup.Add(s,LocalStrings.Count);
				LocalStrings.Add(s);
			}
			return LocalStringLookup[s]+NumberStandardStrings;
		}

		private void WriteLocalStrings(){
			WriteINDEX(LocalStrings.Count,i=>WriteLimitedString(LocalStrings[i]));
		}

		public int GlyphFromCharName(string name){
			EnsureCharnameLookup(Fonts[0]);
			if(Fonts[0].CharnameLookup.ContainsKey(name)) return Fonts[0].CharnameLookup[name];
			return 0;
		}
		
		public Dictionary<string,int> GetCharNameLookup(){
			EnsureCharnameLookup(Fonts[0]);
			return Fonts[0].CharnameLookup;
		}

		private void EnsureCharnameLookup(Font font){
			if(font.CharnameLookup!=null) return;
			font.CharnameLookup=new Dictionary<string, int>();
			for(int i=0;i<font.CharacterNames.Length;i++){
				font.CharnameLookup.Add(font.CharacterNames[i],i);
			}
		}


#region Charsets
		private void WriteCharset(string[] chars){//Format zero, for writing; we don't mind our fonts being larger
			WriteByte(0);
			for(int i=1;i<chars.Length;i++) WriteInt16((short)SIDForWriting(chars[i],false));
		}
		public bool UseCIDCharsetLogic = false;
		private string[] ReadCharset(int glyphs){
			byte format=Data[Position++];
			string[] result=new string[glyphs]; //charset cannot describe a '.notdef' for glyph[0]; so it must be added
			result[0]=LookupString(0);
			switch(format){
				case 0: //The classic, but as CFF fonts are typically larger compared to their PDF container, it's worth supporting the others
					for(int asid=1;asid<glyphs;asid++){
						int nextSID=ReadInt16();
						result[asid]=UseCIDCharsetLogic?nextSID.ToString(): LookupString(nextSID);
					}
					break;
				case 1:
				case 2:
					int i=1;
					while(i<glyphs){
						int startsSID=ReadInt16();
						result[i]=UseCIDCharsetLogic?startsSID.ToString() :LookupString(startsSID);
						i++;
						int number_remaining=format==1 ? ReadByte() : ReadInt16();
						for(int r=0;r<number_remaining && i+r<glyphs;r++) result[i+r]=UseCIDCharsetLogic?(startsSID+r+1).ToString() : LookupString(startsSID+r+1);
						i+=number_remaining;
					}
					break;
				default:
					throw new InvalidOperationException($"CFF charset format {format} not recognised");
			}
			return result;
		}

		private static string[] GetStandardCharset(int charset){
			if(charset<0 || charset>2) throw new ArgumentException("charset");
			if(StandardCharsets[charset]==null){
				string charsetResource;
				switch(charset){
					case 0: charsetResource=Resources.AM.CharsetISOAdobe; break;
					case 1: charsetResource=Resources.AM.CharsetExpert; break;
					case 2: charsetResource=Resources.AM.CharsetExpertSubset; break;
					default: throw new Exception();
				}

				using(var reader=new StringReader(charsetResource)){
					List<string> result=new List<string>();
					string line=reader.ReadLine();
					while(line!=null){
						result.Add(line);
						line=reader.ReadLine();
					}
					StandardCharsets[charset]=result.ToArray();
				}
			}
			return StandardCharsets[charset];
		}
#endregion
#region Font Matrix - get the widths
		public int[] Widths{//used to get the character widths, as this is CCF-sourced it may have to parse each character before stopping!
			get{
				if(m_Widths==null) ExtractWidths();
				return m_Widths;
			}
		}

		private int[] m_Widths;

		private void ExtractWidths(){
			//This is the last known dict (so we can cache the info extracted when it CHANGES);
			DICT dictUsed=null;
			//Defaults
			int defaultWidth=0; //0 means that, if the charstring acts poorly and contains no 'movetos', we get to 0 assuming that's a space
			int nominalWidth=0;
			float matrixMultipler=1.0f;
			//Top level
			if(Fonts[0].TopDICT.ContainsKey("FontMatrix")) matrixMultipler=(Fonts[0].TopDICT["FontMatrix"] as float[])[0]*1000;

			List<int> widths=new List<int>();
			for(int i=0;i<Fonts[0].CharStrings.Length;i++){
				Position=Fonts[0].CharStrings[i].Position;
				SubroutineStack.Clear();
				ProcessOperators(
					Data.Length, CharStringOperators,(op1,operands1)=>EvaluateSubOperators(op1,operands1,(op,operands)=>{
					//The first operator must clear the stack; the width, if given, precedes its operands
					if(!op.StackClearing) throw new InvalidOperationException("Not supported: non-stack clearing operator in T2 CharString before first clearing operator");

					var privateDict=Fonts[0].FDPrivateDICTList?[Fonts[0].FDPrivateDICTByChar[i]] ?? Fonts[0].PrivateDICT;
					if(privateDict!=dictUsed){
						//We have to retain the width last used, in case the private DICT doesn't contain these
						dictUsed=privateDict;
						defaultWidth=(int)(dictUsed?.GetNumber("defaultWidthX",0)??0);
						nominalWidth=(int)(dictUsed?.GetNumber("nominalWidthX",0)??0);
					}

					if(op.Operands.Length==1 && op.Operands[0]==OperandTypes.array){
						//The case where the width is optional
						//an odd number of operands means the first one is the width
						if(operands[0] is int[] xuid && xuid.Length%2 >0){
							widths.Add((int)((xuid[0]+nominalWidth)*matrixMultipler));
						}
						else widths.Add((int)(defaultWidth*matrixMultipler));
					}
					else {
						if(op.Operands.Length < operands.Count){
							widths.Add((int)(((int)operands[0]+nominalWidth)*matrixMultipler)); //the first element given in operand is the width, when there are more than the operator takes
						}
						else widths.Add((int)(defaultWidth*matrixMultipler));
					}
					return false;
				}),true,null);
			}
			m_Widths=widths.ToArray();
		}

		public float CalculateAverageWidth(){
			if(m_Widths==null) ExtractWidths();
			return (float)m_Widths.Sum()/(float)m_Widths.Count();
		}

		/*
		 * 
		 * 
		 * Simple Operator Tokeniser
		 * 
		 */
		private static void InitialiseOperators(){
			TopDICTOperators.Add(new Operator("version",0,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("Notice",1,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("Copyright",1200,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("FullName",2,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("FamilyName",3,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("Weight",4,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("isFixedPitch",1201,OperandTypes.boolean,false));
			TopDICTOperators.Add(new Operator("ItalicAngle",1202,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("UnderlinePosition",1203,OperandTypes.number,-100));
			TopDICTOperators.Add(new Operator("UnderlineThickness",1204,OperandTypes.number,50));
			TopDICTOperators.Add(new Operator("PaintType",1205,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("CharstringType",1206,OperandTypes.number,2));
			TopDICTOperators.Add(new Operator("FontMatrix",1207,OperandTypes.array,new[]{.001f,0,0,.001f,0,0}));
			TopDICTOperators.Add(new Operator("UniqueID",13,OperandTypes.number,null));
			TopDICTOperators.Add(new Operator("FontBBox",5,OperandTypes.array,new []{0,0,0,0}));
			TopDICTOperators.Add(new Operator("StrokeWidth",1208,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("XUID",14,OperandTypes.array,null));
			TopDICTOperators.Add(new Operator("charset",15,OperandTypes.number,0){ForceInt32ParamsOnWrite=true}); //0 allows to write easily then fix up later
			TopDICTOperators.Add(new Operator("Encoding",16,OperandTypes.number,0){ForceInt32ParamsOnWrite=true});//0 allows to write easily then fix up later
			TopDICTOperators.Add(new Operator("CharStrings",17,OperandTypes.number,null){ForceInt32ParamsOnWrite=true});
			TopDICTOperators.Add(new Operator("Private",18,new[]{OperandTypes.number,OperandTypes.number},null){ForceInt32ParamsOnWrite=true});
			//New in CID fonts
			TopDICTOperators.Add(new Operator("SyntheticBase",1220,OperandTypes.number,null));
			TopDICTOperators.Add(new Operator("PostScript",1221,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("BaseFontName",1222,OperandTypes.SID,null));
			TopDICTOperators.Add(new Operator("BaseFontBlend",1223,OperandTypes.delta,null));
			TopDICTOperators.Add(new Operator("ROS",1230,new[]{OperandTypes.SID,OperandTypes.SID,OperandTypes.number},null));
			TopDICTOperators.Add(new Operator("CIDFontVersion",1231,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("CIDFontRevision",1232,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("CIDFontType",1233,OperandTypes.number,0));
			TopDICTOperators.Add(new Operator("CIDCount",1234,OperandTypes.number,8720));
			TopDICTOperators.Add(new Operator("UIDBase",1235,OperandTypes.number,null));
			TopDICTOperators.Add(new Operator("FDArray",1236,OperandTypes.number,null){ForceInt32ParamsOnWrite=true});
			TopDICTOperators.Add(new Operator("FDSelect",1237,OperandTypes.number,null){ForceInt32ParamsOnWrite=true});
			TopDICTOperators.Add(new Operator("FontName",1238,OperandTypes.SID,null));
			


			/* The rest! */
			PrivateDICTOperators.Add(new Operator("BlueValues",6,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("OtherBlues",7,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("FamilyBlues",8,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("FamilyOtherBlues",9,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("BlueScale",1209,OperandTypes.number,0.039625f));
			PrivateDICTOperators.Add(new Operator("BlueShift",1210,OperandTypes.number,7));
			PrivateDICTOperators.Add(new Operator("BlueFuzz",1211,OperandTypes.number,1));
			PrivateDICTOperators.Add(new Operator("StdHW",10,OperandTypes.number,null));
			PrivateDICTOperators.Add(new Operator("StdVW",11,OperandTypes.number,null));
			PrivateDICTOperators.Add(new Operator("StemSnapH",1212,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("StemSnapV",1213,OperandTypes.delta,null));
			PrivateDICTOperators.Add(new Operator("ForceBold",1214,OperandTypes.boolean,false));
			PrivateDICTOperators.Add(new Operator("LanguageGroup",1217,OperandTypes.number,0));
			PrivateDICTOperators.Add(new Operator("ExpansionFactor",1218,OperandTypes.number,0.06f));
			PrivateDICTOperators.Add(new Operator("initialRandomSeed",1219,OperandTypes.number,0));
			PrivateDICTOperators.Add(new Operator("Subrs", 19, OperandTypes.number,null));
			PrivateDICTOperators.Add(new Operator("defaultWidthX", 20, OperandTypes.number,0));
			PrivateDICTOperators.Add(new Operator("nominalWidthX", 21, OperandTypes.number,0));

			CharStringOperators.Add(new Operator("rmoveto",21,new[]{OperandTypes.number,OperandTypes.number},null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("hmoveto",22,OperandTypes.number,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("vmoveto",4,OperandTypes.number,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("rlineto",5,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("hlineto",6,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("vlineto",7,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("rrcurveto",8,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("hhcurveto",27,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("hvcurveto",31,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("rcurveline",24,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("rlinecurve",25,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("vhcurveto",30,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("vvcurveto",26,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("flex",1235,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("hflex",1234,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("hflex1",1236,OperandTypes.array,null){CharStringUsage=2}); 
			CharStringOperators.Add(new Operator("flex1",1237,OperandTypes.array,null){CharStringUsage=2});

			CharStringOperators.Add(new Operator("endchar",14,new OperandTypes[]{},null){CharStringUsage=3});
			
			//Hint directives
			CharStringOperators.Add(new Operator("hstem",1,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("vstem",3,OperandTypes.array,null){CharStringUsage=3});
			CharStringOperators.Add(new Operator("hstemhm",18,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("vstenhm",23,OperandTypes.array,null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("hintmask",19,new OperandTypes[]{},null){CharStringUsage=2});
			CharStringOperators.Add(new Operator("cntrmask",20,new OperandTypes[]{},null){CharStringUsage=2});

			//Operators that work only within a charstring
			CharStringOperators.Add(new Operator("abs",1209,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("add",1210,new[]{OperandTypes.number,OperandTypes.number},null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("sub",1211,new[]{OperandTypes.number,OperandTypes.number},null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("div",1212,new[]{OperandTypes.number,OperandTypes.number},null){StackClearing=false,CharStringUsage=3});
			CharStringOperators.Add(new Operator("neg",1214,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("random",1223,new OperandTypes[]{},null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("mul",1224,new[]{OperandTypes.number,OperandTypes.number},null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("sqrt",1226,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("drop",1218,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("exch",1228,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("index",1229,OperandTypes.array,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("roll",1230,OperandTypes.array,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("dup",1227,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("callsubr",10,OperandTypes.number,null){StackClearing=false,CharStringUsage=3});
			CharStringOperators.Add(new Operator("callgsubr",29,OperandTypes.number,null){StackClearing=false,CharStringUsage=2});
			CharStringOperators.Add(new Operator("return",11,new OperandTypes[]{},null){StackClearing=false,CharStringUsage=3});
			//Type 1 only operators that are still defined
			CharStringOperators.Add(new Operator("hsbw",13,new[]{OperandTypes.number,OperandTypes.number},null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("seac",1206,OperandTypes.array,null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("sbw",1207,new[]{OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number},null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("closepath",9,new OperandTypes[]{},null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("dotsection",1200,new OperandTypes[]{},null){StackClearing=false,CharStringUsage=1});
			CharStringOperators.Add(new Operator("hstem3",1202,new[]{OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number},null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("vstem3",1201,new[]{OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number,OperandTypes.number},null){CharStringUsage=1});
			CharStringOperators.Add(new Operator("callothersubr",1216,OperandTypes.indefinite,null){StackClearing=false,CharStringUsage=1});
			CharStringOperators.Add(new Operator("pop",1217,new OperandTypes[]{},null){StackClearing=false,CharStringUsage=1});
			CharStringOperators.Add(new Operator("setcurrentpoint",1233,new[]{OperandTypes.number,OperandTypes.number},null){CharStringUsage=1});
		}

		//A DICT is ordered in such a way that operands appear first (how many operands relating to the operator is implied by their types in the operator)
		//So, be the reader! Read until we can't carry on, then break off all the operands and match up with an operator (or, optionally, add them as a default)
		//until the reader passes out of bounds
		private object ReadElement(OperatorSet possibleOperators, bool charStringFormat){
			//Read the next 'element' - either an operand or an operator
			int b0=Data[Position++];
			if(b0>=32 && b0<=246) return (b0-139); //size of 1 byte
			if(b0>=247 && b0<=250){ //positive 2 byte int
				return (((b0-247)<<8)+Data[Position++]+108);
			
			} if(b0>=251 && b0<=254){ //negative two byte int
				return -(((b0-251)<<8)+Data[Position++]+108);
			
			}  if(b0==28){
				//3 byte signed 16 bit ints
				return (int)(short)((Data[Position++]<<8)+Data[Position++]);
			
			} if(b0==29 && !charStringFormat || b0==0xFF & charStringFormat){
				//5 byte normal format 32 bit signed integer
				return (Data[Position++]<<24)+(Data[Position++]<<16)+(Data[Position++]<<8)+Data[Position++];
			
			} if(b0==30 && ! charStringFormat){
				//Floating point!
				b0=Data[Position++];
				StringBuilder numberBuilder=new StringBuilder();
				int useThis=((b0)>>4); //High nibble
				bool usingHighNibble=true;
				while(useThis!=0xf){
					switch(useThis){
						case 0xa: numberBuilder.Append("."); break;
						case 0xb: numberBuilder.Append("E"); break;
						case 0xc: numberBuilder.Append("E-"); break;
						case 0xd: throw new InvalidOperationException();
						case 0xe: numberBuilder.Append("-"); break;
						default: numberBuilder.Append((char)(useThis+'0')); break; //Thank goodness for ascii be contiguous in 0-9
					}
					if(usingHighNibble) useThis=(b0&0xf);
					else {
						b0=Data[Position++];
						useThis=((b0)>>4);
					}
					usingHighNibble=!usingHighNibble;
				}
				return float.Parse(numberBuilder.ToString(),CultureInfo.InvariantCulture);
			} if(b0==12){
				//An 12 prefixed operator (reserved 2 byte value)
				b0=(12*100)+Data[Position++];
				if(possibleOperators.ContainsKey(b0)) return possibleOperators[b0];
			}
			else if(b0<=21 || (b0<32 && charStringFormat)){
				if(possibleOperators.ContainsKey(b0)) return possibleOperators[b0];
			}
			else {
				throw new InvalidOperationException("Invalid DICT op: "+b0);
			}
			//unknown operator
			if(!possibleOperators.PermitUnknown) throw new Exception($"Code {b0} is not a valid operator code for {possibleOperators.SetName}");
			Globals.NonFatalOperationalError($"Code {b0} is not a valid operator code for {possibleOperators.SetName}",true);
			return new Operator("Unknown"+b0,b0,OperandTypes.indefinite,null);
		}

		//An operator is encoded as SEVERAL elements - maybe numbers/indices, or otherOperators, then an operator.
		//we can however know an operator is if we've read them all in and it's not followed by further operators.
		//First read the DICT into a dictionary - then evaluate several on behalf of the caller
		private delegate bool EvaluatedOperatorFunction(Operator op, List<object> values);
		private delegate void ReadIndexElement(int index,int length);
		private delegate void WriteIndexElement(int index);
		private void ProcessOperators(int endsAt, OperatorSet possibleOperators, EvaluatedOperatorFunction fnDoOperator, bool doDefaults=true, List<object> pendingOperands=null){
			pendingOperands=pendingOperands??new List<object>();
			while(Position<endsAt){
				object o=ReadElement(possibleOperators,possibleOperators==CharStringOperators);
				if(o is Operator op){ //Read in all the operands as types dictated in the operator
					if(op.Operands.Any() && op.CanTreatAsArray){ //e.g. delta and array types read as ONE operand (if there are more than one, combine them to one operand array)
						if(pendingOperands.Count>0){
							if(op.ArrayIsFloat){
								float[] allf=pendingOperands.Cast<object>().Select(o2 => Float(o2)).ToArray();
								pendingOperands.Clear();
								pendingOperands.Add(allf);
								if(op.Operands[0]==OperandTypes.delta){//Let's put these back into an absolute sense now for callers
									for(int i=1;i<allf.Length;i++) allf[i]=allf[i]+allf[i-1];
								}
							}
							else {
								int[] alli=pendingOperands.Cast<object>().Select(o2=>Int(o2)).ToArray();
								pendingOperands.Clear();
								pendingOperands.Add(alli);
								if(op.Operands[0]==OperandTypes.delta){
									for(int i=1;i<alli.Length;i++) alli[i]+=alli[i-1];
								}
							}
						}
					}
					if(doDefaults)
						for(int i=pendingOperands.Count;i<op.Operands.Count();i++){ //read the operands
							if(op.CanTreatAsArray && op.defaults==null)
								pendingOperands.Add(new float[]{});
							else {
								if(op.defaults?[i]==null) throw new InvalidOperationException($"Operand {i} of CFF operator {op.Name} is not optional");
								pendingOperands.Add(op.defaults[i]);
							}
						}
					if(fnDoOperator(op,pendingOperands)){
						if(op.StackClearing) pendingOperands.Clear();
					}
					else return;
					//Otherwise, we can continue expecting more operands.
				}
				else pendingOperands.Add(o); //Operands precede operators, since they are all execute-and-pop commands
			}
		}

		//This is a sub-procedure to evaluate sub operators (callsubr, return)
		private bool EvaluateSubOperators(Operator op,List<object> values,EvaluatedOperatorFunction fnOtherOperators){
			int subrIndex;
			switch(op.Name){
				case "callsubr":
				case "callgsubr":
					SubroutineStack.Push(Position);
					if(SubroutineStack.Count>MaxSubroutineNesting)
						throw new InvalidOperationException("CharString subroutines nested too deeply");
//Go fetch the code!
					subrIndex=Convert.ToInt32(values.Last());
					var routines=op.Name=="callsubr"?Fonts[0].SubRoutines:GlobalSubs;
					if(routines==null)
						throw new InvalidOperationException($"CharString {op.Name} used but no subroutines are defined");

					//Subroutine numbers are stored with a bias that depends on how many routines there are
					subrIndex=EvaluateSubRoutineNumber(subrIndex,routines);
					if(subrIndex<0 || subrIndex>=routines.Count)
						throw new InvalidOperationException($"CharString {op.Name} refers to undefined subroutine {subrIndex}");
					Position=routines[subrIndex].Position;
					values.RemoveAt(values.Count-1);
					break;
				case "return":
					if(SubroutineStack.Count==0) 
						throw new InvalidOperationException("CharString has return operator outside subroutine");
					Position=SubroutineStack.Pop();
					break;
				default:
					return fnOtherOperators(op,values);
			}
			return true;
		}

		/** Collect some bytes around the currnet position to print during DEBUG **/
		private string DiagnosticValues{
			get{
				var sb=new StringBuilder();
				for(int i=Math.Max(0,Position-10);i<Math.Min(Position+10,Data.Length-1);i++){
					if(i==Position) sb.Append("[");
					sb.Append(Data[i]);
					if(i==Position) sb.Append("]");
					sb.Append(" ");
				}
				return sb.ToString();
			}
		}

		private DICT ReadDICT(int endsAt,OperatorSet possibleOperators,bool addDefaults=true){
			var dict=new DICT(possibleOperators);
			ProcessOperators(endsAt,possibleOperators,dict.Add,true,null);
			if(addDefaults) dict.FillDefaults();
			return dict;
		}

		private static int EvaluateSubRoutineNumber(int encoded,List<Routine> routines){
			if(routines.Count<1240) return encoded+107;
			if(routines.Count<33900) return encoded+1131;
			return encoded+32768;
		}

//Use an instance per DICT - for turning plain PDF values into DICT compatible things!
		private class DICT : Dictionary<string,object>{
			public readonly OperatorSet Operators;
			public DICT(OperatorSet possibleOperators){
				Operators=possibleOperators;
			}
			public bool Add(Operator op,List<object> operands){
				//The case where they are arrays/delta
				if(op.Operands.Count()==1){
					//single values
					Add(op.Name,operands[0]);
				}
				else Add(op.Name,operands.ToArray());
				return true;
			}
			public void FillDefaults(){//process at end to ensure whole dictionary loaded
				foreach(var op in Operators.Values){
					if(!ContainsKey(op.Name) && op.defaults!=null){
						Add(op.Name,op.defaults.Count()==1?op.defaults[0]:op.defaults);
					}
				}
			}
			public float GetNumber(string key,float def=float.MinValue){//Only for computations
				if(!ContainsKey(key)){
					if(def!=float.MinValue) return def;
				}
				return Convert.ToSingle(this[key]);
			}
		}

//Writing
		private void WriteDICT(DICT dict,OperatorSet posOps){
			foreach(var k in dict.Keys){
				var o=posOps.FindByName(k);
				var v=dict[k];
				bool isDelta=o.Operands[0]==OperandTypes.delta;
				int lastBase=0;

				if(v is System.Collections.IEnumerable multi && !(v is string)){
					foreach(object v2 in multi){
						if(isDelta){
							//Write these out as relative offsets
							int current=(v2 as PDFInteger)?.Content ?? (int)v2;
							WriteOperandValue(current-lastBase,false);
							lastBase=current;
						}
						else WriteOperandValue(v2,o.ForceInt32ParamsOnWrite);
					}
				}
				else {
					if(o.Operands.Count()!=1) throw new Exception($"DICT entry {k} has a single value, but should be multiple operands");
					WriteOperandValue(v,o.ForceInt32ParamsOnWrite);
				}

				//then write the operator
				if(o.Code>=1200){
					WriteByte(12);
					WriteByte((byte)(o.Code-1200));
				}
				else WriteByte((byte)o.Code);
			}
		}

		private void WriteOperandValue(object value,bool forceIntTo32bit){
			if(value is int valInt){
				if(valInt>=-107&&valInt<=107 && !forceIntTo32bit){
					WriteByte((byte)(valInt+139));
				}
				else if(valInt>=108&&valInt<=1131 && !forceIntTo32bit){
					valInt-=108;
					WriteByte((byte)((valInt/256)+247));
					WriteByte((byte)(valInt&0xFF));
				}
				else if(valInt>=-1131&&valInt<=-108 && !forceIntTo32bit){
					valInt=-valInt-108;
					WriteByte((byte)((valInt/256)+251)); //whole right
					WriteByte((byte)(valInt&0xFF)); //bit mask
				}
				else if(valInt>=-32768&&valInt<=32767 && !forceIntTo32bit){
					WriteByte(28); //header
					WriteByte((byte)((valInt>>8)&0xFF));
					WriteByte((byte)(valInt&0xFF));
				}
				else {
					WriteByte(29);
					WriteInt32(valInt);
				}
			}
			else if(value is float valFloat){
				WriteByte(30);
				string sNumber=valFloat.ToString(CultureInfo.InvariantCulture)+'Z';
				sNumber=sNumber.Replace("E-","Q"); //disambiguation
				//e.g. 12.34e2 is 1234
				int pair=-1;
				foreach(char c in sNumber){
					int nibble;
					switch(c){
						case '.': nibble=0x0A; break;
						case 'E': nibble=0x0B; break;
						case 'Q': nibble=0xC; break;
						case 'Z': nibble=0xf; break;
						case '-': nibble=0xe; break;
						default:
							if(c<'0' && c>'9') throw new Exception("Unexpected char in CFF float encode");
							nibble=c-'0'; //ascii numeric encoding is contiguous from 0
							break;
					}
					if(pair<0) pair=nibble;
					else {
						WriteByte((byte)(nibble+(pair<<4)));
						pair=-1;
					}
				}
				if(pair>=0) WriteByte(0xff);//stuff the pair if we're unpaired (it's filler, 0xf is a terminator)
			}
			else if(value is string valStr){
				WriteOperandValue(SIDForWriting(valStr,true),false);//permit the new addition of new strings
			}
			else if(value is bool valBool){
				WriteByte(valBool?(byte)140:(byte)139); //these are just reserved values within the operator range that mean true and false
			}
			else if(value is Element valueElement){
				WriteOperandValue(Unbox(valueElement),false);
			}
			else throw new Exception("Unexpected value type in CFF DICT");
		}


	//We have to write the CharStrings in order to get the offsets for writing the charset!
		private void FillAllRoutinesData(IEnumerable<Routine> col){
			if(col==null) return;
			foreach(var r in col){
				if(r.Data==null){
					r.Data=new byte[r.Length];
					Array.Copy(Data,r.Position,r.Data,0,r.Length);
					r.Position=-1;
				}
			}//else assume we've copied it already!
		}


#endregion

		// The structure to hold global data
		internal sealed class Operator{
			public readonly string Name;
			public readonly int Code;
			public readonly OperandTypes[] Operands;
			public readonly object[] defaults;
			public readonly bool ArrayIsFloat;
			public bool ForceInt32ParamsOnWrite;
			public bool StackClearing=true;
			public int CharStringUsage;
			public bool CanTreatAsArray => Operands.Length==1 && (Operands[0]==OperandTypes.array || Operands[0]==OperandTypes.delta);
			public Operator(string name,int code,OperandTypes type,object def){
				Name=name;
				Code=code;
				Operands=new[]{type};
				if(def!=null)defaults=new[]{def};
				if(type==OperandTypes.array || type==OperandTypes.delta){
					if(def is float[]) ArrayIsFloat=true;
				}
			}
			public Operator(string name,int code,OperandTypes[] types,object[] defaults){
				Name=name;
				Code=code;
				Operands=types;
				this.defaults=defaults;
			}

			public override string ToString(){
				return Name;
			}
		}
		private sealed class OperatorSet : Dictionary<int,Operator>{
			public readonly bool PermitUnknown;
			public readonly string SetName;
			public OperatorSet(string name,bool permitUnknown=false){
				SetName=name;
				PermitUnknown=permitUnknown;
			}
			private readonly Dictionary<string, Operator> NameLookup = new Dictionary<string, Operator>();
			public void Add(Operator op){
				Add(op.Code,op);
				NameLookup.Add(op.Name,op);
			}
			public Operator FindByName(string name)=>NameLookup.ContainsKey(name)?NameLookup[name]:null;
		}
		private readonly struct Hint : IComparable<Hint>,IEquatable<Hint>{
			public readonly bool Vertical;
			public readonly int Start;
			public readonly int Delta;
			public Hint(bool v,int start,int delta){
				Vertical=v;
				Start=start;
				Delta=delta;
			}
			public override bool Equals(object obj){
				if(!(obj is Hint)) return false;
				var other=(Hint)obj;
				return Vertical==other.Vertical && Start==other.Start && Delta==other.Delta;
			}
			public override int GetHashCode(){unchecked{//Suppresses arithmetic operation overflow error that pops up otherwise
					int hashCode=Vertical.GetHashCode();
					hashCode=(hashCode*397)^Start;
					hashCode=(hashCode*397)^Delta;
					return hashCode;
				}
			}
			public int CompareTo(Hint other){
				if(Vertical!=other.Vertical) return Vertical?1:-1;
				return Start.CompareTo(other.Start);
			}
			public bool Equals(Hint other)=>Vertical==other.Vertical && Start==other.Start && Delta==other.Delta;
		}
		private class T1Info{
			public readonly List<Operator> operators=new List<Operator>();
			public readonly List<List<object>> operands=new List<List<object>>();
			public int side=-1;
			public int width=-1;
			public readonly List<Hint> hints=new List<Hint>();
			public bool hintSection=true;
			public bool needHintMasks=false;
			public List<Hint> currentHints=new List<Hint>();
		}
		public class Routine{
			public int Position;
			public int Length;
			public byte[] Data;
			public Routine(int position,int length){Position=position;Length=length;Data=null;}
			public Routine(byte[] data){Data=data;Position=-1;Length=data.Length;}
			public void Write(CFFProgram program){
				program.WriteBytes(Data);
			}
		}
		private class Font{
			public string Name;
			public DICT TopDICT;
			public DICT PrivateDICT; //Type 2 only (we can convert all others to Type2!)
			public byte[] CustomEncoding;
			public string[] StandardEncodingUsed;
			public Routine[] CharStrings;
			public List<Routine> SubRoutines; //Type 2 only (local ones)
			public string[] CharacterNames;
			public Dictionary<string,int> CharnameLookup;
			public List<DICT> FDPrivateDICTList;
			public int[] FDPrivateDICTByChar;
		}
		public CFFProgram(Dictionary<string, object> topDict, Dictionary<string, object> privateDict, string[] charNames, byte[][] charStrings, byte[] encoding, byte[][] subrs){
			//Serialise a version of this in Type 2
			//Build fonts array :D
			Font thisfont=new Font();
			Fonts=new Font[]{thisfont};

			//Build the top dict
			thisfont.Name=topDict["FontName"].ToString();
			thisfont.TopDICT=BuildDICTFromExternal(topDict,TopDICTOperators);
			thisfont.TopDICT["CharstringType"]=2;
			//Private dict
			thisfont.PrivateDICT=BuildDICTFromExternal(privateDict,PrivateDICTOperators);
			//Encoding
			thisfont.CustomEncoding=encoding;
			if(encoding==null) thisfont.StandardEncodingUsed=StandardEncoding;
			//Char Strings
			//Convert to T2 while we're doing it
#region widthsSideBearings
			var bOriginal=Data; //the conversion works on Data, so keep the original to restore
			m_Widths=new int[charStrings.Length];
			SideBearings=new int[charStrings.Length];
			try{
				var bigbuffer=new byte[1000];
				for(int i=0;i<charStrings.Length;i++){
					int width;
					int side;
					SubroutineStack.Clear();
					charStrings[i]=ConvertCharString1(charStrings[i],bigbuffer,false,subrs,out width,out side);
					m_Widths[i]=width;
					SideBearings[i]=side;
				}
			}
			finally{//don't leak temp data
				Data=bOriginal;
			}
#endregion
			thisfont.CharStrings=charStrings.Cast<byte[]>().Select(data=>new Routine(data)).ToArray();
			thisfont.SubRoutines=null; //Place in main dict after WriteAll
			GlobalSubs=new List<Routine>();

			thisfont.CharacterNames=charNames;

			thisfont.TopDICT["FontBBox"]=(thisfont.TopDICT["FontBBox"] as System.Collections.IEnumerable).Cast<object>().Select(o=>(int)o).ToArray();

			LocalStrings=new List<string>();
			LocalStringLookup=new Dictionary<string, int>();
			WriteAll();
		}

		private DICT BuildDICTFromExternal(Dictionary<string,object> external,OperatorSet possibleOperators){
			var rt=new DICT(possibleOperators);
			foreach(string key in external.Keys){
				if(possibleOperators.FindByName(key)==null) continue;// unexpected values
				var e=external[key];
				if(e is Element) e=Unbox((Element)e);
				rt.Add(key,e);
			}
			return rt;
		}

		public static object Unbox(Element value){
			//This only works for simple values!
			if(value is PDFInteger) return ((PDFInteger)value).Content;
			if(value is PDFReal) return ((PDFReal)value).Content;
			if(value is PDFString || value is PDFName) return value.ToString(); //ToString handles unescape/unquote
			if(value is PDFArray aValue) return aValue.Contents.Cast<Element>().Select(sub=>Unbox(sub)).ToArray(); //returns a simple type array even Element unboxed types
			if(value is PDFBoolean bValue) return bValue.Content;
			throw new Exception("Not an expected simple Element: "+value.GetType());
		}

		private static string OperandDiagnostic(object operand){
			switch(operand){
				case object[] o:
					if(o.Length==1) return OperandDiagnostic(o[0]);
					return string.Join(",",o.Select(o2=>OperandDiagnostic(o2)));
				case int[] iarr:
					return string.Join(",",iarr.Select(i=>i.ToString()));
				case List<object> lst:
					return OperandDiagnostic(lst.ToArray());
				case Routine r:
					return $"Routine: pos={r.Position}, length={r.Length}";
			}
			return operand.ToString();
		}

		private static float Float(object o){
			if(o is float) return (float)o;
			if(o is int) return (int)o;
			throw new Exception("Not a number");
		}
		private static int Int(object o){
			if(o is float) return (int)(float)o;
			if(o is int) return (int)o;
			throw new Exception("Not a number");
		}
//Convert PDF CharStrings (type 1) to type 2
	//The subroutine calls are expanded inline, and the hints are collected and written out as T2 hint operators
	//(with hintmasks when the hints change within the glyph)
		private byte[] ConvertCharString1(byte[] cs1,byte[] buffer,bool isSubroutine,byte[][] subrs,out int width,out int side){
			Data=cs1;
			Position=0;
			var info=new T1Info();

			//get all the relevant operators - the subroutines need to be rendered inline, and calls for noop ignored
			ProcessOperators(cs1.Length,CharStringOperators,(op,sourceOperands)=>ConvertT1Operator(op,sourceOperands,info,subrs),false,null);

			//Now write them out again in an efficient (and permitted) manner

			width=info.width;
			side=info.side;

			Data=buffer;
			Position=0;
			if(!isSubroutine){
				if(info.width<0) throw new Exception("T1 charstring: width not specified");
				WriteOperandValue(info.width,false); //this is dropped in render, but is useful to exist for rendering out a nominal width override
			}


			if(info.operators.Count!=info.operands.Count) throw new Exception("T1-T2 conversion operand/operator mismatch");
			info.hints.Sort();
			foreach(var hint in info.hints){
				WriteOperandValue(hint.Start,false);
				WriteOperandValue(hint.Delta,false);
				if(hint.Vertical) WriteByte((byte)(info.needHintMasks?23:03));//vstem/vstemhm
				else WriteByte((byte)(info.needHintMasks?18:1));//hstem/hstemhm
			}

			if(side!=0){
				//Move to the side bearing
				WriteOperandValue(side,false);
				WriteByte((byte)22);
			}

			for(int i=0;i<info.operators.Count;i++){
				var op=info.operators[i];
				if(op.Name=="hintmask"){
					if(info.needHintMasks){
						int bytesneeded=(info.hints.Count+7)/8;
						byte[] hintmask=new byte[bytesneeded];
						foreach(var hint2 in info.operands[i]){
							int index=info.hints.IndexOf((Hint)hint2);
							hintmask[index/8]|=(byte)(1<<(7-index%8));
						}
						WriteByte(19);//that's the hintmask command
						foreach(var bitmask in hintmask) WriteByte(bitmask);
					}
					continue;//no hintmask (we don't need them) - just ignore this op
				}
				foreach(object operand in info.operands[i]){
					if(operand is System.Collections.IEnumerable enm){
						foreach(object val in enm) WriteOperandValue(val,false);
					}
					else WriteOperandValue(operand,false);
				}
				if(op.Code>=1200) WriteByte(12);
				WriteByte((byte)(op.Code%100));
			}

			var result=new byte[Position];
			Array.Copy(Data,0,result,0,Position);
			return result;
		}

		private bool ConvertT1Operator(Operator op,List<object> sourceOperands,T1Info info,byte[][] subrs){
			//Convert a type1 'plain' operator to Type 2 by doing the following:
			//Process the args, executing calls to subrs (expanding them inline) and pass over/parse the ones we need
			//Everything useful is stored in 'info'
			var oSOperands=sourceOperands.Clone();
			switch(op.Name){
				case "callothersubr":{
					//Only othersubr 3 (hint replacement) is carried over; the others cannot be converted and their arguments are dropped
					int othersubr=Int(sourceOperands.Last());
					if(othersubr!=3) { 
						Globals.NonFatalOperationalError($"T1 charstring: callothersubr cannot be converted to T2",false);
						sourceOperands.RemoveAt(sourceOperands.Count-1);
						int numargs=Int(sourceOperands.Last());
						if(numargs>0) sourceOperands.RemoveRange(sourceOperands.Count-numargs,numargs);
					}
					else {
						sourceOperands.RemoveAt(sourceOperands.Count-2);
						sourceOperands.RemoveAt(sourceOperands.Count-2);
					}
					break;
				}
				case "callsubr":{ //Expand the callsubr inline
					int othersubr=Int(oSOperands.Last());
					sourceOperands.RemoveAt(sourceOperands.Count-1);

					if(subrs==null || othersubr<0 || othersubr>=subrs.Length || subrs[othersubr]==null)
						throw new InvalidOperationException($"T1 charstring: callsubr refers to undefined subroutine {othersubr}");

					var p=Data;
					int i=Position;
					SubroutineStack.Push(i);
					if(SubroutineStack.Count>MaxSubroutineNesting)
						throw new InvalidOperationException("T1 charstring: subroutines nested too deeply");
					Data=subrs[othersubr];
					Position=0;
					ProcessOperators(Data.Length,CharStringOperators,(op2,sourceOperands2)=>ConvertT1Operator(op2,sourceOperands2,info,subrs),false,sourceOperands);
					SubroutineStack.Pop();
					Data=p;
					Position=i;
					break;
				}
				case "hstem3":
				case "vstem3":{
					if(!info.hintSection){
						info.needHintMasks=true;
						info.currentHints.Clear();
						info.hintSection=true;
					}
					for(int i=0;i<3;i++){
						var h=new Hint(op.Name.StartsWith("v"),Int(oSOperands[i*2]),Int(oSOperands[i*2+1]));
						if(info.hints.IndexOf(h)<0) info.hints.Add(h);
						info.currentHints.Add(h);
					}
					break;
				}
				case "hstem":
				case "vstem":{
					if(!info.hintSection){
						info.needHintMasks=true;
						info.currentHints.Clear();
						info.hintSection=true;
					}
					int[] rng=(int[])oSOperands[0];
					var h=new Hint(op.Name.StartsWith("v"),rng[0],rng[1]);
					if(info.hints.IndexOf(h)<0) info.hints.Add(h);
					info.currentHints.Add(h);
					break;
				}
				case "hsbw":{//sbx,wx: side bearing and width
					info.side=Int(oSOperands[0]);
					info.width=Int(oSOperands[1]);
					break;}
				case "sbw":{//sbx,sby,wx,wy  so the width is wx
					info.side=Int(oSOperands[0]);
					info.width=Int(oSOperands[2]);
					break;}
				case "return":
				case "pop":
				case "closepath":
				case "dotsection":
				case "setcurrentpoint":
					break;
				default:{//move the rest along
					if((op.CharStringUsage&2) == 0) throw new Exception($"T1 operator '{op.Name}' not handled");
					if(info.hintSection){
						//we can now re-calculate the hintmasks - that is, we've established the hintmap
						info.operators.Add(CharStringOperators.FindByName("hintmask"));
						info.operands.Add(info.currentHints.Clone().Cast<object>().ToList());
						info.hintSection=false;
					}
					info.operators.Add(op);
					info.operands.Add(oSOperands);
					break;}
			}
			return true;
		}

		#endregion
		#endregion
	}
}
