namespace WinWELNEFENClient.Enums
{
    /// <summary>
    /// Why the image editor was opened (ImageEditorViewModel.ImgEditorMode): Attach hands the result
    /// to the caller through Attach/Cancel, Edit (from the gallery) saves and closes.
    /// </summary>
    public enum ImageEditorMode
    {
        Attach,
        Edit
    }
}
