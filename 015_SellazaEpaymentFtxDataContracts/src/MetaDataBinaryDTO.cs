/*
 * Holds a raw byte payload as metadata and converts it to and from hexadecimal text. TryParse
 * strips whitespace and reads two hex digits per byte, and Format writes bytes as upper-case pairs
 * grouped into blocks and lines. Format's output uses only spaces and newlines as separators, so
 * TryParse reads it back.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
	public class MetaDataBinaryDTO : MetaDataBaseDTO
    {      
        private byte[] data;
        [DataMember]
        public byte[] Data { get { return data; } set { if(value != this.data) { this.data = value; NotifyPropertyChanged("Data"); } } }

		public override MetaDataBaseDTO Clone ()
		{
			var tgt = new MetaDataBinaryDTO ();
			CopyTo (tgt);
			return tgt;
		}

		public void CopyTo(MetaDataBinaryDTO tgt)
		{
			base.CopyTo (tgt);
            // The bytes go into a new array so the clone never shares the source buffer; a null
            // array stays null.
            if(Data == null)
                tgt.Data = null;
            else
            {
                tgt.Data = new byte[Data.Length];
                this.Data.CopyTo(tgt.Data, 0);
            }
		}

        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleBinary(this);
        }

        public bool TryParse(string s)
        {
            byte[] data = null;

            // Data is assigned even when parsing fails, so a failed parse leaves Data null.
            var toRet = TryParse(s, out data);
            Data = data;
            return toRet;
        }

        public static bool TryParse(string s, out byte[] data)
        {
            // Null, empty or whitespace-only input counts as success with a null result, not an
            // empty array.
            if (string.IsNullOrWhiteSpace(s))
            {
                data = null;
                return true;
            }

            // Only spaces, tabs, CR and LF are dropped; any other separator is not a hex digit
            // and makes the parse return false.
            var trimmed = s.Replace(" ", "");
            trimmed = trimmed.Replace("\t", "");
            trimmed = trimmed.Replace("\r", "");
            trimmed = trimmed.Replace("\n", "");

            // An odd count of remaining characters cannot form whole bytes. For example, "0A ff",
            // a line break and "10" become "0Aff10" and parse to 0x0A, 0xFF, 0x10, while "0A1"
            // fails here.
            if (trimmed.Length%2 != 0)
            {
                data = null;
                return false;
            }

            var tgt = new byte[trimmed.Length>>1];
            var i = 0;
            for (int idx = 0, end = trimmed.Length; idx < end; idx += 2)
            {
                byte b;
                if (!byte.TryParse(trimmed.Substring(idx, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                {
                    data = null;
                    return false;
                }
                tgt[i] = b;
                i++;
            }

            data = tgt;
            return true;
        }

        public string Format(int bytesPerBlock, int blocksPerLine)
        {
            return Format(Data, bytesPerBlock, blocksPerLine);
        }

        public static string Format(byte[] data, int bytesPerBlock, int blocksPerLine)
        {
            if (data == null || data.Length == 0)
                return string.Empty;

            var toret = new StringBuilder();
            var isFirst = true;
            var blockCount = 0;
            var byteCount = 0;

            foreach (var b in data)
            {
                // A bytesPerBlock or blocksPerLine of zero turns off that grouping. With
                // bytesPerBlock 2, blocksPerLine 2 and bytes 01 02 03 04 05, the third byte starts
                // a new block after three spaces and the fifth starts a new line, giving "01 02
                // 03 04", a newline, then "05".
                if (bytesPerBlock != 0 && byteCount == bytesPerBlock)
                {
                    isFirst = true;
                    byteCount = 0;
                    blockCount++;

                    if (blocksPerLine != 0 && blockCount == blocksPerLine)
                    {
                        blockCount = 0;
                        toret.Append("\n");
                    }
                    else
                    {
                        toret.Append("   ");
                    }
                }

                byteCount++;
                if (isFirst)
                    isFirst = false;
                else
                    toret.Append(" ");

                toret.Append(b.ToString("X2"));
            }

            return toret.ToString();
        }
	}
}
