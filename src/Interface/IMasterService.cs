/*
 * Contract for master data, all or for one user, refreshed stock data, and adding or updating
 * roles.
 */
using CommonModal.Model;
using System;

namespace ServiceLayer.src.Interface
{
    public interface IMasterService<T>
    {
        string MasterData();

        string MasterDataByUid(Guid UserUid);

        string RefreshedStockDataService();

        string AddUpdateNewRoleService(NewRolesModal newRolesModal);
    }
}
