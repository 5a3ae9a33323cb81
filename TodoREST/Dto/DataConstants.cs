namespace Torrarix.DataModelDto
{
    /// <summary>
    /// IsSync values of the local rows: 0 is in step with the server.
    /// </summary>
    public enum EntitySyncStatusEnum
    {
        SyncToServer = 1,
        PendingSyncChild = 2
    }

    public static class DataConstants
    {
        public static class Status
        {
            public static class Stock
            {
                public const int Available = 0;
                public const int Reserved = 1;
                public const int Unavailable = 2;
                public const int ReservedApproved = 3;
                public const int SPR = 4;
            }
        }
    }
}
