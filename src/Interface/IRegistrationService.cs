/*
 * Contract for registering, paging, current-user detail, mobile checks and roles. The vendor
 * service above passes its own class as T.
 */
using CommonModal.Model;

namespace ServiceLayer.src.Interface
{
    public interface IRegistrationService<T>
    {
        string Register(RegistrationModel _RegistrationModel);

        string FetchRecordService(string SearchStr, string SortBy, int PageIndex, int PageSize);

        string CurrentUserDetailService(string UserUid);

        string CheckMobileExists(string MobileNo);

        string GetRoles();
    }


}
