/*
 * Issues a signed JWT access token and a saved refresh token for a client user, either from a
 * username and password or from a user record the caller already has. The credential path checks
 * the user, then the client's active state. It then loads branches, menu, permissions,
 * configuration, stocks and lockers, and bundles them into the response. Both paths share the
 * token settings and BuildRefreshToken, and they save the refresh token before setting
 * IsAuthenticated. Every early return hands back a model whose IsAuthenticated is still false.
 */
using AutoMapper;
using ClientModel.ClientUserSection;
using ClientModel.ClientUserSection.ViewModels;
using ClientService.ClientSection;
using Core.Helper;
using Core.Model.ClientSection;
using Core.Security;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Model.ClientUserSection;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace ClientService.ClientUserSection
{
    public class AuthenticateService : IAuthenticateService
    {
        private readonly IClientUserService clientUserSer;
        private readonly IClientService clientSer;
        /// <summary>
        /// Taken from options once in the constructor; Secret, Issuer, Audience, AccessExpiration
        /// and RefreshExpiration set token signing and lifetimes for both paths.
        /// </summary>
        private readonly TokenManagement _tokenManagement;
        private readonly IClientBranchService clientBranchSer;
        private readonly IClientStockService clientStockSer;
        private readonly IClientLockerService clientLockerSer;
        private readonly IMapper Mapper;
        public AuthenticateService(IClientUserService ClientUserService,
            IOptions<TokenManagement> tokenManagement,
            IClientLockerService clientLockerService,
            IClientService ClientService, IMapper mapper, IClientBranchService ClientBranchService, IClientStockService ClientStockService)
        {
            clientUserSer = ClientUserService;
            clientSer = ClientService;
            _tokenManagement = tokenManagement.Value;
            clientBranchSer = ClientBranchService;
            clientStockSer = ClientStockService;
            clientLockerSer = clientLockerService;
            Mapper = mapper;
        }
        /// <summary>
        /// The failures checked here do not throw; they return the partly filled model with
        /// IsAuthenticated left false.
        /// </summary>
        public async Task<IsAuthenticatedModel> IsAuthenticated(TokenRequest request)
        {
            Claim[] claimsuser;
            SigningCredentials credentials;
            // AccessExpiration counts days, so a value of 7 gives an expiry seven days from now.
            // This is the Expiration the caller sees, while the token's own expiry is read from
            // the clock again a moment later.
            var accessTokenExpiration = DateTime.UtcNow.AddDays(_tokenManagement.AccessExpiration);
            var isAuthenticatedModel = new IsAuthenticatedModel();
            if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
                return isAuthenticatedModel;
           
            var user = await clientUserSer.IsValidUser(request.Username, request.Password);
            // A user marked valid but with an empty UserId is still rejected, because UserId
            // becomes the NameIdentifier claim and the refresh token owner.
            if (!user.IsValidUser || string.IsNullOrEmpty(user.UserId))
                return isAuthenticatedModel;
            // Assigned before the later checks, so a returned model can hold the user details
            // while IsAuthenticated is false, for example when the client is inactive.
            isAuthenticatedModel.IsValidUserModel = user;

            var client = await clientSer.GetById(user.ClientId);
            if (client is null || !client.IsActive)
                return isAuthenticatedModel;
            
            var branches = await clientBranchSer.GetUserBranches(user.ClientId, user.UserId);
            // Only null stops login here, so an empty branch list passes. The menu check below
            // also rejects an empty list.
            if (branches == null)
                return isAuthenticatedModel;

            var menu = await clientUserSer.GetMenu(user.ClientId, user.UserId);
            if (menu == null || menu.Count == 0)
                return isAuthenticatedModel;

            var userPermissions = await clientUserSer.GetAllPermissions(user.UserId);
            if (userPermissions == null)
                return isAuthenticatedModel;

            var clientConfig = await clientSer.GetClientConfiguration(user.ClientId);
            if (clientConfig == null)
                return isAuthenticatedModel;

            // Stocks and lockers are not checked and go into the response as returned.
            var stocks = await clientStockSer.GetUserStocks(user.ClientId, user.UserId);
            var lockers=await clientLockerSer.GetUserLockers(user.ClientId, user.UserId);
            // The token carries only the user id and client id. Profile, menu, permissions and the
            // other loaded data travel in the response body instead.
            claimsuser = new Claim[]
            {
             new(ClaimTypes.NameIdentifier, user.UserId),
             new("ClientId", user.ClientId.ToString())
            };

            // A missing secret is detected only after all lookups have run.
            if (_tokenManagement.Secret == null)
                return isAuthenticatedModel;

            // HS256 with a symmetric key made from the secret's UTF-8 bytes, so anything that
            // validates these tokens must use the same secret.
            credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_tokenManagement.Secret)), "HS256");
            var issuer = _tokenManagement.Issuer;
            var audience = _tokenManagement.Audience;

            var jwtToken = new JwtSecurityToken(issuer: issuer, audience: audience, claims: claimsuser,
                expires: DateTime.UtcNow.AddDays(_tokenManagement.AccessExpiration), signingCredentials: credentials);

            ClientUserRefreshToken refresh = BuildRefreshToken(user.UserId);
            // Only a negative save result counts as failure; zero or more lets login go on.
            if (await clientUserSer.SaveRefreshToken(refresh) < 0)
                return isAuthenticatedModel;

            isAuthenticatedModel.IsAuthenticated = true;
            isAuthenticatedModel.AccessToken = new AccessToken
                                               {
                                                 Token = new JwtSecurityTokenHandler().WriteToken(jwtToken),
                                                 Expiration = accessTokenExpiration,
                                                 Refresh = Mapper.Map<RefreshTokenDto>(refresh),
                                                 Profile = user.User,
                                                 Branches = branches,
                                                 Menu = menu,
                                                 UserPermissions = userPermissions,
                                                 Stocks = stocks,
                                                 Lockers=lockers,
                                                 Config = clientConfig,
                                                 ClientName = client.Name
                                               };

            return isAuthenticatedModel;
        }

        /// <summary>
        /// For a user already identified: no password check or data lookups, only the active-client
        /// check. On success the response holds just the token, its expiration and the refresh
        /// token.
        /// </summary>
        public async Task<IsAuthenticatedModel?> IsAuthenticated(Model.ClientUserSection.ClientUser? ClientUser)
        {
            var isAuthenticatedModel = new IsAuthenticatedModel();
            var accessTokenExpiration = DateTime.UtcNow.AddDays(_tokenManagement.AccessExpiration);

            var client = await clientSer.GetById(ClientUser.ClientId);
            if (client is null || !client.IsActive)
                return isAuthenticatedModel;

            var claimsuser = new Claim[]
            {
                new(ClaimTypes.NameIdentifier, ClientUser.Id),
                new("ClientId", ClientUser.ClientId.ToString())
            };

            if (_tokenManagement.Secret == null)
                return isAuthenticatedModel;

            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_tokenManagement.Secret)), "HS256");
            var issuer = _tokenManagement.Issuer;
            var audience = _tokenManagement.Audience;

            var jwtToken = new JwtSecurityToken(issuer: issuer, audience: audience, claims: claimsuser,
                expires: DateTime.UtcNow.AddDays(_tokenManagement.AccessExpiration), signingCredentials: credentials);


            var refresh = BuildRefreshToken(ClientUser.Id);
            if (await clientUserSer.SaveRefreshToken(refresh) < 0)
                return isAuthenticatedModel;

            isAuthenticatedModel.IsAuthenticated = true;
            isAuthenticatedModel.AccessToken = new AccessToken
                                               {
                                                   Token = new JwtSecurityTokenHandler().WriteToken(jwtToken),
                                                   Expiration = accessTokenExpiration,
                                                   Refresh = Mapper.Map<RefreshTokenDto>(refresh),
                                               };

            return isAuthenticatedModel;
        }

        /// <summary>
        /// The refresh value is a new GUID string passed through IdentityHelper.HashPassword. The
        /// row Id is a separate GUID. With RefreshExpiration set to 30, ExpiresUtc lands about
        /// thirty days after IssuedUtc, since the clock is read twice.
        /// </summary>
        ClientUserRefreshToken BuildRefreshToken(string userId)
        {
            return new ClientUserRefreshToken
            {
                ClientUserId = userId,
                Token = IdentityHelper.HashPassword(Guid.NewGuid().ToString()),
                ExpiresUtc = DateTime.UtcNow.AddDays(_tokenManagement.RefreshExpiration),
                IssuedUtc = DateTime.UtcNow,
                Id = Guid.NewGuid().ToString()
            };

        }
    }
}
