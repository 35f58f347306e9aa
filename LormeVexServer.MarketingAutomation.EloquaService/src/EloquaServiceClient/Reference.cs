namespace LormeVexServer.MarketingAutomation.EloquaService.EloquaServiceClient {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorCode", Namespace="http://schemas.datacontract.org/2004/07/EloquaAPI.Data")]
    public enum ErrorCode : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnexpectedException = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnexpectedDataException = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnauthorizedAction = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DuplicateValue = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValidationIssue = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDataType = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequiredFieldNotSpecified = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaximumLengthExceeded = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ItemNotFound = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReadOnlyField = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidField = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendEmailStatus", Namespace="http://schemas.datacontract.org/2004/07/EloquaAPI")]
    public enum SendEmailStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Complete = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failure = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Queued = 3,
    }
}
