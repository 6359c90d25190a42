namespace DorraTia.VelroTorService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DirType", Namespace="http://schemas.datacontract.org/2004/07/VelroTorDataContracts.DeviceInfo")]
    public enum DirType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Changed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Deleted = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Main = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorString.ErrorCode", Namespace="http://schemas.datacontract.org/2004/07/WDUtilities")]
    public enum ErrorStringErrorCode : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionError = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidUser = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CannotOpenResource = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessDenied = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidHandle = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiskFull = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnableToRemoveDirectory = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MediaIsWriteProtected = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceNotFound = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceAlreadyExists = 80,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LockViolation = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadRequest = 400,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unauthorized = 401,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden = 403,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound = 404,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MethodNotAllowed = 405,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProxyAuthenticationRequired = 407,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Timeout = 408,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Conflict = 409,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PreconditionFailed = 412,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutOfRange = 416,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalServerError = 500,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotImplemented = 501,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadGateway = 502,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceUnavailable = 503,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotEnoughQuota = 507,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoContent = 204,
    }
}
