// Stand-in for the BricsCAD .NET API (Teigha.Runtime): plain in-memory replacement, BricsCAD can't be had here.
namespace Teigha.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NotImplementedYet = 3,
        InvalidInput = 4,
        InvalidIndex = 8,
        NullObjectPointer = 9,
        NotApplicable = 12,
        KeyNotFound = 26,
        InvalidKey = 27,
        DuplicateKey = 30,
        WrongObjectType = 32,
        AlreadyInDb = 52,
        NotInDatabase = 65,
        NullObjectId = 66,
        WasErased = 79,
        WasOpenForWrite = 81,
        NotOpenForWrite = 83,
        FileNotFound = 84,
        FileAccessErr = 85,
        BadDxfSequence = 100,
        InvalidSymbolTableName = 110,
        DuplicateRecordName = 111,
        UnknownHandle = 117,
        WrongDatabase = 122,
        RegisteredApplicationIdNotFound = 126,
        NoActiveTransactions = 150,
        OnLockedLayer = 160,
        LockViolation = 260,
        UserBreak = 275,
        InvalidOpenState = 290,
    }

    /// <summary>The API's exception: carries an ErrorStatus; the message is the status name
    /// prefixed with "e", as the CAD reports it.</summary>
    public partial class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus)
        {
            ErrorStatus = errorStatus;
        }

        public Exception(ErrorStatus errorStatus, string message) : base(message)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }
}
