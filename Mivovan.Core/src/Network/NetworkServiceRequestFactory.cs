using System;
using Mivovan.Core.Models.Interfaces;
using Mivovan.Core.Network.Models;
using Mivovan.Core.Network.Models.interfaces;
using Mivovan.Core.Services.Network.Models;

namespace Mivovan.Core.Network
{
    public static class NetworkServiceRequestFactory
    {
        public static RegistrationRequest CreateRegistrationRequest(string login, string password, string name, string surname,string secondname, string phone, string role)
        {
            return new RegistrationRequest
            {
                User = new User
                {
                    Email = (login ?? "").Trim(),
                    Password = password,
                    FirstName = (name ?? "").Trim(),
                    LastName = (surname ?? "").Trim(),
                    RegistrationRoleId = role
                } 
            };
        }

        public static LoginRequest CreateLoginRequest(string login, string password, IAppConst appConst)
        {
            return new LoginRequest
            {
                Login = (login ?? "").Trim(),
                Password = password,
                ClientId = appConst.ClientId,
                ClientSecret = appConst.ClientSecret,
            };
        }


        public static LoginRequestRu CreateLoginRequestRu(string code, IAppConst appConst)
        {
            return new LoginRequestRu
            {
                ClientId = appConst.ClientId,
                ClientSecret = appConst.ClientSecret,
                Code = code
            };
        }

        public static UpdateUserInfoRequest UpdateUserInfonRequest(UserInfoResponse user)
        {
            return new UpdateUserInfoRequest()
            {
                User = new UserInfoResponse
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    MiddleName = user.MiddleName,

                    Country = user.Country,
                    CityName = user.CityName,

                    Phone = user.Phone,
                    BirthDay = user.BirthDay,

                    Gender = user.Gender,
                }
            };
        }

        public static ActivateCodeRequest CreateActivateCodeRequest(string code)
        {
            return new ActivateCodeRequest
            {
                Code = code,
            };
        }

        public static GetCatalogsRequest CreateCatalogRequest(string sourceMotionId, string catalogId)
        {
            return new GetCatalogsRequest
            {
                License = new License()
                {
                    SourceMotionId = sourceMotionId,
                    CatalogId = catalogId,
                }
            };
        }

        public static T CreateRequest<T>()
        {
            return (T)Activator.CreateInstance(typeof(T));
        }
    }
}
