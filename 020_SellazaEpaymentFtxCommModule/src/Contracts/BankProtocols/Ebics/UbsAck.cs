/*
 * Parses an acknowledgement text once, in the constructor, into read-only fields; the properties
 * only return them. The constructor finds the SOH character, skips it and the two characters after
 * it, and splits the rest into non-empty lines. It then reads two space-delimited header lines,
 * two whole lines, and six lines that must start with a four-character tag. The :7A: value chooses
 * how the :21: and :79: lines are split. Malformed input throws Exception with a descriptive
 * message, so a constructed object always holds every field.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using System;

    public class UbsAck
    {
        private readonly string _data;
        private readonly string _sender;
        private readonly string _seqNumber;
        private readonly string _format;
        private readonly string _receiver;
        private readonly string _priority;
        private readonly string _datumZeit;
        private readonly string _id;
        private readonly string _ubsConstString;
        private readonly string _refNr;
        private readonly string _msgConfirm;
        private readonly string _anzRecords;
        private readonly string _absenderId;
        private readonly string _recordNr;
        private readonly string _transaktionsArt;
        private readonly string _totalbetragString;
        private readonly string _errorCode;

        public string Sender
        {
            get { return _sender; }
        }

        public string SeqNumber
        {
            get { return _seqNumber; }
        }

        public string Format
        {
            get { return _format; }
        }

        public string Priority
        {
            get { return _priority; }
        }

        public string Receiver
        {
            get { return _receiver; }
        }

        public string DatumZeit
        {
            get { return _datumZeit; }
        }

        public string Id
        {
            get { return _id; }
        }

        public string UbsConstString
        {
            get { return _ubsConstString; }
        }

        public string RefNr
        {
            get { return _refNr; }
        }

        public string MsgConfirm
        {
            get { return _msgConfirm; }
        }

        public string AnzRecords
        {
            get { return _anzRecords; }
        }

        public string AbsenderId
        {
            get { return _absenderId; }
        }

        public string RecordNr
        {
            get { return _recordNr; }
        }

        public string TransaktionsArt
        {
            get { return _transaktionsArt; }
        }

        public string TotalbetragString
        {
            get { return _totalbetragString; }
        }

        public string ErrorCode
        {
            get { return _errorCode; }
        }

        public UbsAck(string data)
        {
            _data = data;
            // Text before the SOH character is ignored; only the part after it is parsed.
            int bof = data.IndexOf('\x01');
            if (bof < 0)
                throw new Exception("Invalid ACK File (Missing <SOH>)");

            // RemoveEmptyEntries makes CRLF, lone LF and blank lines all count as one break, so
            // indexes 0 to 9 refer to non-empty lines only. If fewer than ten such lines exist,
            // the indexing below throws IndexOutOfRangeException instead of the descriptive
            // Exception.
            string[] lines = data.Substring(bof + 3).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The split is at the first space only: "ABC 0042" gives Sender "ABC" and SeqNumber
            // "0042"; any later spaces stay in SeqNumber.
            bof = lines[0].IndexOf(' ');
            if (bof < 0) throw new Exception("Invalid ACK File (Delimiter in 1st header line.)");
            _sender = lines[0].Substring(0, bof);
            _seqNumber = lines[0].Substring(bof + 1);

            bof = lines[1].IndexOf(' ');
            if (bof < 0) throw new Exception("Invalid ACK File (Delimiter in 2nd header line.)");
            _format = lines[1].Substring(0, bof);
            _priority = lines[1].Substring(bof + 1);

            // The receiver and date-time lines are taken whole, without any format check.
            _receiver = lines[2];
            _datumZeit = lines[3];

            // The length test comes before Substring, so a short line raises the descriptive
            // Exception rather than ArgumentOutOfRangeException; the tag match is case-sensitive.
            if (lines[4].Length < 4 || lines[4].Substring(0, 4) != ":20:")
                throw new Exception("Invalid ACK File (Tag :20: line)");
            _id = lines[4].Substring(4);

            if (lines[5].Length < 4 || lines[5].Substring(0, 4) != ":12:")
                throw new Exception("Invalid ACK File (Tag :12: line)");
            _ubsConstString = lines[5].Substring(4);

            if (lines[6].Length < 4 || lines[6].Substring(0, 4) != ":2A:")
                throw new Exception("Invalid ACK File (Tag :2A: line)");
            _refNr = lines[6].Substring(4);

            // The :7A: line is read before the :21: line because its value decides how the :21:
            // and :79: lines are interpreted; the expected order in the text is :21: at index 7,
            // then :7A: at index 8.
            if (lines[8].Length < 4 || lines[8].Substring(0, 4) != ":7A:")
                throw new Exception("Invalid ACK File (Tag :7A: line)");
            _msgConfirm = lines[8].Substring(4);

            if (lines[7].Length < 4 || lines[7].Substring(0, 4) != ":21:")
                throw new Exception("Invalid ACK File (Tag :21: line)");
            if (lines[9].Length < 4 || lines[9].Substring(0, 4) != ":79:")
                throw new Exception("Invalid ACK File (Tag :79: line)");
            // Only the exact text "ACK" takes this branch; "ack" or "ACK " with a trailing space
            // goes to the error branch.
            if (_msgConfirm == "ACK")
            {
                _anzRecords = lines[7].Substring(4);
                _absenderId = string.Empty;
                _recordNr = string.Empty;
                _transaktionsArt = string.Empty;
                _totalbetragString = lines[9].Substring(4);
                _errorCode = string.Empty;
            }
            else
            {
                // Fourteen characters covers the four-character tag plus two fixed five-character
                // fields; a line of exactly fourteen characters gives an empty TransaktionsArt.
                if (lines[7].Length < 14)
                    throw new Exception("Invalid ACK File (Tag :21: line)");
                _anzRecords = string.Empty;
                // ":21:ABCDE00007XYZ" gives AbsenderId "ABCDE", RecordNr "00007" and
                // TransaktionsArt "XYZ".
                _absenderId = lines[7].Substring(4, 5);
                _recordNr = lines[7].Substring(9, 5);
                _transaktionsArt = lines[7].Substring(14);
                _totalbetragString = string.Empty;
                _errorCode = lines[9].Substring(4);
            }
        }
    }
}
