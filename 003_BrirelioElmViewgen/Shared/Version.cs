namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// ELM version of a salary declaration, told by the namespace of its root element.
    /// </summary>
    public enum Version
    {
        /// <summary>Not an ELM salary declaration</summary>
        NULL_VERSION,

        [StringValue("http://www.brirelio.ch/schema/sd/20051002/SalaryDeclaration")]
        ELM_2_0,

        [StringValue("http://www.brirelio.ch/schema/sd/20090803/SalaryDeclaration")]
        ELM_3_0,

        [StringValue("http://www.brirelio.ch/schema/sd/20130514/SalaryDeclaration")]
        ELM_4_0
    }
}
