using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KBiModacBD.ServiceReference
{
    [ServiceContract(ConfigurationName="ServiceReference.IKBiModacWCF", SessionMode=SessionMode.Required, Namespace="http://kactus")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IAppServerContract
    {
        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiModacWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiModacWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiModacWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiModacWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_GetParams", ReplyAction="http://kactus/IKBiModacWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiModacWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action="http://kactus/IKBiModacWCF/AS_Execute", ReplyAction="http://kactus/IKBiModacWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/ProgramLogin", ReplyAction="http://kactus/IKBiModacWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action="http://kactus/IKBiModacWCF/Generic", ReplyAction="http://kactus/IKBiModacWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action="http://kactus/IKBiModacWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiModacWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action="http://kactus/IKBiModacWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiModacWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiModacWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/GenerarRMT", ReplyAction="http://kactus/IKBiModacWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action="http://kactus/IKBiModacWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiModacWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action="http://kactus/IKBiModacWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiModacWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
