namespace WinWELNEFENClient.Enums
{
    /// <summary>
    /// The editor panel shown in the image editor (ImageEditorViewModel.ImageEditorAction); None is
    /// the picture with its layers.
    /// </summary>
    public enum ImageEditorAction
    {
        None,
        Collage,
        Caption,
        Sketch,
        Enhance
    }
}
