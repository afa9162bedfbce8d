namespace KNmNivelBD.ServiceReference {
    using System.ServiceModel;
    using System.CodeDom.Compiler;


    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmNivelWCF", SessionMode=SessionMode.Required)]
    public interface IKNmNivelWCF {

        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmNivelWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmNivelWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmNivelWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmNivelWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_GetParams", ReplyAction="http://kactus/IKNmNivelWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmNivelWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AS_Execute", ReplyAction="http://kactus/IKNmNivelWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/ProgramLogin", ReplyAction="http://kactus/IKNmNivelWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/Generic", ReplyAction="http://kactus/IKNmNivelWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmNivelWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmNivelWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmNivelWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/GenerarRMT", ReplyAction="http://kactus/IKNmNivelWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmNivelWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKNmNivelWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmNivelWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }

}
