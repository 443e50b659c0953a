#pragma warning disable 1591

namespace KSoIntebBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKSoIntebWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKSoIntebWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKSoIntebWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_GetRecords", ReplyAction="http://kactus/IKSoIntebWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_DataRequest", ReplyAction="http://kactus/IKSoIntebWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKSoIntebWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_GetParams", ReplyAction="http://kactus/IKSoIntebWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_RowRequest", ReplyAction="http://kactus/IKSoIntebWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AS_Execute", ReplyAction="http://kactus/IKSoIntebWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/ProgramLogin", ReplyAction="http://kactus/IKSoIntebWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/Generic", ReplyAction="http://kactus/IKSoIntebWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKSoIntebWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/ActualizarSalidas", ReplyAction="http://kactus/IKSoIntebWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKSoIntebWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/GenerarRMT", ReplyAction="http://kactus/IKSoIntebWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/AsignaEmpresa", ReplyAction="http://kactus/IKSoIntebWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKSoIntebWCF/EjecutarSQL", ReplyAction="http://kactus/IKSoIntebWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

#pragma warning restore 1591
