namespace PlasticPipe.Certificates
{
    /// <summary>
    /// The user's answer about a server certificate.
    /// </summary>
    public enum CertOperationResult
    {
        Cancel,
        DoNotAddToStore,
        AddToStore
    }
}
