/*
 * Gives each session type a fixed number, grouped in ranges. Out members run from 100 to 142, In
 * members from 200 to 257 and then 300 to 301, OutBill is 400, system sessions lie between 904 and
 * 950, and the last two members are 960 and 961. The numbers have gaps, so casting an arbitrary
 * int can produce a value with no named member. A new member needs an unused number, so that
 * existing numbers stay the same.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum SessionTypeDTO
    {
        OutDta = 100,
        OutMt10X = 101,
        OutEzag = 102,
        OutDdPf = 103,
        OutLsv = 105,
        OutFrei = 110,
        OutDtaEil = 111,
        OutEzagPrio = 112,
        OutEzagExp = 113,
        OutDtaOhne = 114,
        OutDtaDispo = 115,
        OutEzagLohn = 116,
        OutEzagLohnExp = 117,
        OutDtaEinzel = 118,
        OutDtaEinzelEil = 119,
        OutDtaTest = 120,
        OutEzagTest = 122,
        OutP008 = 128,
        OutP001 = 130,
        OutDdPfTest = 133,
        OutGt836 = 141,
        OutMtD10 = 142,

        InMt940 = 200,
        InEsr = 201,
        InDdPf = 203,
        InMt571 = 204,
        InEuroEsr = 205,
        InAvisPf = 207,
        InFrei = 210,
        InExch = 211,
        InEuroEsr2 = 215,
        InDtaPtk = 216,
        InIpi = 217,
        InMt942Intra = 218,
        InKtoXml = 219,
        InMt942Vm = 220,
        InEDoc = 221,
        InLsvXml = 222,
        InMtXxx = 223,
        InXmlDoc = 224,
        InMt513 = 228,
        InMt515 = 229,
        InMt535 = 230,
        InMt536 = 231,
        InMt537 = 232,
        InMt940Multi = 233,
        InMt942Multi = 234,
        InRecBle = 235,
        InDocOv = 236,
        InSendFiles = 237,
        InMailMsgs = 238,
        InProtMulti = 239,
        InIpILsvXml = 240,
        InP002 = 241,
        InEInv = 242,
        InC053 = 243,
        InC054 = 244,
        InBankdocCat = 245,
        InMsgs = 246,
        InC052 = 247,
        InLsvPlusEsr = 248,
        InMt566 = 249,
        InMt320 = 250,
        InAck = 251,
        InMt330 = 252,
        InMt350 = 253,
        InMt590 = 254,
        InMt900 = 255,
        InMt910 = 256,
        InMt300 = 257,
        /// <summary>
        /// InShipList and InBill start a separate block at 300, apart from the 2xx run of the other
        /// In members.
        /// </summary>
        InShipList = 300,
        InBill = 301,

        /// <summary>
        /// OutBill sits alone at 400, outside the 1xx block that holds the other Out members.
        /// </summary>
        OutBill = 400,

        // system sessions ( >= 900)
        XPwdCh = 904,
        XCtrLock = 906,
        XInitUpld = 910,
        XInitDnld = 920,
        XInit = 950,

        // MBSIP items that need no session work
        HELP = 960,
        AMDNECHG = 961
    }
}
