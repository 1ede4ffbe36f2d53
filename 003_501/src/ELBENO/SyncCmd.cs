namespace ELBENO
{
    /// <summary>
    /// Synchrionization command protocol
    /// </summary>
    public enum SyncCmd : byte
    {
        /// <summary>
        /// Explicit values are the protocol codes; the byte base type limits them to 0 through 255.
        /// </summary>
        SyncAll = 0,    // args: none                       
        AddedDataSet = 1,   // args: datasetid, dataset data. specified when operation is successfull
        RemovedDataSet = 2,     // args: datasetid. specified when operation is successfull
        ModifiedDataSet = 3,    // args: datasetid, updated attributes. specified when operation is successfull
    }
}
