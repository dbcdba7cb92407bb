namespace WinWELNEFENClient.Enums
{
    /// <summary>
    /// Collage layout (CollageViewModel.TemplateMode): one to five pictures, four layouts each from
    /// two on. Each name is also the key of its DataTemplate (CollageImageTemplateSelector).
    /// </summary>
    public enum CollageTemplateMode
    {
        OnePicTemplate,
        TwoPicTemplate1,
        TwoPicTemplate2,
        TwoPicTemplate3,
        TwoPicTemplate4,
        ThreePicTemplate1,
        ThreePicTemplate2,
        ThreePicTemplate3,
        ThreePicTemplate4,
        FourPicTemplate1,
        FourPicTemplate2,
        FourPicTemplate3,
        FourPicTemplate4,
        FivePicTemplate1,
        FivePicTemplate2,
        FivePicTemplate3,
        FivePicTemplate4
    }
}
