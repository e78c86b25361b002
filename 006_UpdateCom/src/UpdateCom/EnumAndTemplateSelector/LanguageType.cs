namespace UpdateCom.EnumAndTemplateSelector
{
    // 界面语言 (the language the product starts the updater with)
    public enum LanguageType
    {
        English,
        German,
        French,
        Spanish,
        Japanese,
        Arabic,
    }
}
