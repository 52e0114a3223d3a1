namespace SESAMKEY
{
    /// <summary>
    /// Licence enable slots (index into SESAMKey.m_Ena). Values 0-12 follow the switch positions of
    /// a version 1 key (SESAMKey.V1_und_INI_From_String). SESAMKeyEna names slots 0..24 by
    /// Enum.GetName; a slot without a name here gets a null name, which its ToString shows as empty.
    /// </summary>
    enum SesEna
    {
        SE_MESSAGEN,
        SE_SEMESC,
        SE_SOFTESC,
        SE_SEMPROG,
        SE_SEMTASTE,
        SE_SEMTEST,
        SE_SEMPROT,
        SE_SEMRUN,
        SE_GRUPPEN,
        SE_FORMEL,
        SE_KOMMUNIKATION,
        SE_USB,
        SE_CUSTOM1,
        SE_VIEW
    }
}
