namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Members take the values 0 to 5 in the order declared, so reordering them changes the number
    /// behind each icon.
    /// </summary>
    public enum CustomDialogIcons
    {
        None,
        Information,
        Question,
        Shield,
        Stop,
        Warning
    }
}
