/*
 * Layout of a dialog page with up to three input properties, each with a MetaDataItemType, name,
 * label, second label, semantic and required flag, plus the page name, title and an image file id.
 */
using System;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    public class DialogView
    {
        /// <summary>
        /// ParametersCount is set on its own and is never checked against how many properties are
        /// filled.
        /// </summary>
        public int ParametersCount { get; set; }
        public MetaDataItemType Property1Type { get; set; }
        public MetaDataItemType Property2Type { get; set; }
        public MetaDataItemType Property3Type { get; set; }
        public string PageName { get; set; }
        public string PageTitle { get; set; }
        public string Param1Semantic { get; set; }
        public string Property1Label { get; set; }
        public string Property1SndLabel { get; set; }
        public string Property1Name { get; set; }
        public string Param2Semantic { get; set; }
        public string Property2Label { get; set; }
        public string Property2SndLabel { get; set; }
        public string Property2Name { get; set; }
        public string Param3Semantic { get; set; }
        public string Property3Name { get; set; }
        public bool IsProperty3Required { get; set; }
        public string Property3Label { get; set; }
        public string Property3SndLabel { get; set; }
        /// <summary>
        /// ImageFileId is Guid.Empty until set.
        /// </summary>
        public Guid ImageFileId { get; set; }
        /// <summary>
        /// The required flags are declared in the order 3, 2, 1; the order changes nothing when
        /// they are read or set by name.
        /// </summary>
        public bool IsProperty2Required { get; set; }
        public bool IsProperty1Required { get; set; }
    }
}
