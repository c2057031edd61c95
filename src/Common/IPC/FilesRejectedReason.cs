namespace Common.IPC
{
    /// <summary>
    /// Why the erase service refused to store a path.
    /// </summary>
    public enum FilesRejectedReason
    {
        NotFound,
        AccessDenied
    }
}
