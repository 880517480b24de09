/*
 * Reads device types, brands, models and their Pronto codes from a SQLite database through
 * IIrSqliteNetConnection, binding integer arguments to ? placeholders. The filtered type and brand
 * lists join through Models and group by id, so each entry appears once. Models and codes are then
 * completed in place: each model gets its brand, type and codes, and each code gets its common
 * function, each through its own query. Results are copied into lists so those lookups run once
 * rather than on every enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class IrSqliteNetSignalLibrary : ISignalLibrary
    {
        private readonly IIrSqliteNetConnection _connection;

        public IrSqliteNetSignalLibrary(IIrSqliteNetConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException();
        }

        public IEnumerable<IDeviceType> GetDeviceTypes()
        {
            return _connection.Query<DeviceType>("select * from DeviceTypes");
        }

        public IEnumerable<IDeviceType> GetDeviceTypes(int brandId)
        {
            // For example, a brand with three models of one type and one model of another yields
            // two type rows, one each.
            return _connection.Query<DeviceType>("select * from DeviceTypes "
                                                + "join Models on Models.DeviceTypeId == DeviceTypes.DeviceTypeId "
                                                + "where Models.BrandId == ? "
                                                + "group by DeviceTypes.DeviceTypeId", brandId);
        }

        public IEnumerable<IDeviceBrand> GetDeviceBrands()
        {
            return _connection.Query<DeviceBrand>("select * from Brands");
        }

        public IEnumerable<IDeviceBrand> GetDeviceBrands(int deviceTypeId)
        {
            // Grouped the same way as the type query, so a brand with many models of one type
            // appears once.
            return _connection.Query<DeviceBrand>("select * from Brands "
                                                + "join Models on Models.BrandId == Brands.BrandId "
                                                + "where Models.DeviceTypeId == ? "
                                                + "group by Brands.BrandId", deviceTypeId);
        }

        public IEnumerable<IDeviceModel> GetDeviceModels(int deviceTypeId, int brandId)
        {
            // Returned models come with their brand, type and codes already looked up.
            var queriedModels = _connection.Query<DeviceModel>("select * from Models where DeviceTypeId == ? and BrandId == ?", deviceTypeId, brandId);
            return CompleteQueriedModels(queriedModels);
        }

        public IEnumerable<IProntoCode> GetDeviceModelCodes(int modelId)
        {
            var queriedCodes = _connection.Query<ProntoCode>("select * from CodeSets where ModelId == ?", modelId);
            // Completed like a model's codes, so each code carries its common function.
            return CompleteQueriedCodes(queriedCodes);
        }

        public Version GetLibraryVersion()
        {
            string databaseVersion = _connection.ExecuteScalar<string>("select DatabaseVersion from Version");
            // A null result falls back to "1.0"; a string that is not a version number makes the
            // Version constructor throw.
            return new Version(databaseVersion ?? "1.0");
        }

        #region Private Methods

        private IEnumerable<DeviceModel> CompleteQueriedModels(IEnumerable<DeviceModel> queriedModels)
        {
            IEnumerable<DeviceModel> completeModels = queriedModels.Select(CompleteQueriedModel);
            // ToList runs the per-model queries now, once, instead of on each later enumeration.
            return completeModels.ToList();
        }

        private DeviceModel CompleteQueriedModel(DeviceModel queriedModel)
        {
            // The queried object is filled in place, not copied.
            DeviceModel completeModel = queriedModel;
            completeModel.Brand = _connection.FindWithQuery<DeviceBrand>("select * from Brands where BrandId == ?", queriedModel.BrandId);
            completeModel.DeviceType = _connection.FindWithQuery<DeviceType>("select * from DeviceTypes where DeviceTypeId == ?", queriedModel.DeviceTypeId);
            // Codes are loaded and completed here too, so one model costs three queries plus one
            // more per code.
            completeModel.Codes = CompleteQueriedCodes(_connection.Query<ProntoCode>("select * from CodeSets where ModelId == ?", queriedModel.ModelId));
            return completeModel;
        }

        private IEnumerable<ProntoCode> CompleteQueriedCodes(IEnumerable<ProntoCode> queriedCodes)
        {
            IEnumerable<ProntoCode> completeCodes = queriedCodes.Select(CompleteQueriedCode);
            return completeCodes.ToList();
        }

        private ProntoCode CompleteQueriedCode(ProntoCode queriedCode)
        {
            ProntoCode completeCode = queriedCode;
            // One lookup query per code, keyed by its CommonFunctionId.
            completeCode.CommonFunction = _connection.FindWithQuery<CommonFunction>("select * from CommonFunctions where CommonFunctionId == ?", queriedCode.CommonFunctionId);
            return completeCode;
        }

        #endregion
    }
}
