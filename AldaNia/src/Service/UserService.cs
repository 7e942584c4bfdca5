/*
 * Looks up a user by email on the remote server. GetUserFromCloudDB posts a body holding only the
 * email to api/User/checkIfUserAlreadyExistsInDb and returns the parsed User. The async variant
 * runs that blocking call on a background task.
 */
using AldaNia.Model;
using AldaNia.SeriLog;
using System.Threading.Tasks;
using static AldaNia.Model.WebApiHelper;

namespace AldaNia.Service
{
    // Communicate with the RemoteServer about requesting User information.
    public class UserService
    {
        private readonly string _baseApiMethod;
        private readonly IDWLogger _logger;

        public UserService( IDWLogger logger )
        {
            _logger = logger;
            _baseApiMethod = "api/User/";
        }

        public async Task<User> GetUserFromCloudDBAsync(string email)
        {
            _logger.LogInfo( $"GetUserFromCloudDBAsync({email})" );
            // Exceptions from the blocking call surface when the returned task is awaited.
            return await Task.Factory.StartNew(() =>
            {
                return GetUserFromCloudDB( email );
            } );
        }

        public User GetUserFromCloudDB( string userEmail )
        {
            _logger.LogInfo( $"GetUserFromCloudDB({userEmail})" );
            var uri = _baseApiMethod + "checkIfUserAlreadyExistsInDb";
            CreateUser user = new CreateUser()
            {
                email = userEmail
            };
            return PostRequestAndProcessReponse<User>( uri, user, _logger );
        }
    }
}
