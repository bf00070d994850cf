namespace OblaTro.Models.Entities.Module
{
    /// <summary>
    /// Defines the type of module action: readonly, writeonly or readwrite.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// Unlike the other sets this one starts at 0, so default is DisplayDataOnly.
        /// </summary>
        DisplayDataOnly = 0,
        AcceptUserInputOnly,
        DisplayDataAndAcceptUserInput,
        Snippet
    }
}
