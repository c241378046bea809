// NorviVo names these classes its own way; they stand in 018 (ZalviRia) and 020 under the names used
// there, and NorviVo's callers reach them through these names.
global using ClassLogger = ZalviRia.Ebics.Logger;
global using ClassXmlSignaturesAndDigests1 = ZalviRia.Ebics.XmlSignaturesAndDigests1;
global using ClassEbicsNameSpaces1 = Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.EbicsNameSpaces;
