// Stand-in for the telematics server: accounts, sign-in, registration and password restore by SMS
// code, push tokens.
using System.Text.Json.Nodes;

namespace Server
{
    /// <summary>
    /// Each handler works on the in-memory lists of ServerState and finds an account by its
    /// userName or by an entry of its "_aliases" array. Confirmation and restore codes are kept per
    /// account id under "confirm:" and "restore:" keys, and a code is used up on its first match.
    /// SendCode records each code in LastSmsCode and prints it to the console.
    /// </summary>
    public static class UserEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // AuthenticateUserMethod: the login is the phone number or one of the account's aliases.
            app.On(state, "POST", "user/authenticate", call =>
            {
                var login = call.Str("username");
                var user = FindUser(state, login);
                if (user == null || (string)user["_password"] != call.Str("password"))
                {
                    throw new ApiFault(400, "Неверный логин или пароль");
                }

                return new JsonObject { ["token"] = state.IssueToken((string)user["id"]), ["user"] = user.DeepClone() };
            }, anonymous: true);

            // RegisterUserMethod: the new account waits for its phone number to be confirmed.
            app.On(state, "POST", "user/register", call =>
            {
                var phone = call.Str("phoneNumber");
                if (string.IsNullOrEmpty(phone) || FindUser(state, phone) != null)
                {
                    throw new ApiFault(400, "Пользователь с таким номером телефона уже зарегистрирован");
                }

                var user = new JsonObject
                {
                    ["id"] = ServerState.NewId("u"),
                    ["userName"] = phone,
                    ["fullName"] = call.Str("fullName"),
                    ["email"] = call.Str("email"),
                    ["dateTimeOffset"] = call.Long("dateTimeOffset"),
                    ["phoneNumberConfirmed"] = false,
                    ["commands"] = new JsonArray(),
                    ["parameters"] = new JsonObject(),
                    ["_password"] = call.Str("password")
                };
                state.List("users").Add(user);
                return new JsonObject { ["token"] = state.IssueToken((string)user["id"]) };
            }, anonymous: true);

            // SendConfirmationCodeMethod
            app.On(state, "POST", "user/confirmation-code", call =>
            {
                var user = FindUser(state, call.Str("phoneNumber")) ?? throw new ApiFault(404, "Пользователь не найден");
                // SendCode reuses the code already kept for this key, so asking again texts the
                // same code until user/confirm uses it up.
                state.SendCode("confirm:" + (string)user["id"], (string)user["userName"]);
                return null;
            }, anonymous: true);

            // ConfirmRegistrationMethod
            app.On(state, "POST", "user/confirm", call =>
            {
                var user = FindUser(state, call.Str("phoneNumber")) ?? throw new ApiFault(404, "Пользователь не найден");
                if (!state.UseCode("confirm:" + (string)user["id"], call.Str("code")))
                {
                    throw new ApiFault(400, "Неверный код подтверждения");
                }

                user["phoneNumberConfirmed"] = true;
                return new JsonObject { ["token"] = state.IssueToken((string)user["id"]), ["user"] = user.DeepClone() };
            }, anonymous: true);

            // RestoreUserPasswordMethod: the new password applies once the texted code comes back.
            app.On(state, "POST", "user/password/restore", call =>
            {
                var user = FindUser(state, call.Str("login")) ?? throw new ApiFault(404, "Пользователь не найден");
                // The pending password sits in "_newPassword" and only replaces "_password" at
                // user/password/confirm; Public strips both fields from every answer.
                user["_newPassword"] = call.Str("newPassword");
                state.SendCode("restore:" + (string)user["id"], (string)user["userName"]);
                return null;
            }, anonymous: true);

            // ConfirmRestoreUserPasswordMethod
            app.On(state, "POST", "user/password/confirm", call =>
            {
                var user = FindUser(state, call.Str("login")) ?? throw new ApiFault(404, "Пользователь не найден");
                if (user["_newPassword"] == null || !state.UseCode("restore:" + (string)user["id"], call.Str("code")))
                {
                    throw new ApiFault(400, "Неверный код подтверждения");
                }

                user["_password"] = (string)user["_newPassword"];
                user.Remove("_newPassword");
                return null;
            }, anonymous: true);

            // PutUserMethod
            app.On(state, "PUT", "user", call =>
            {
                if (call.Str("id") != call.UserId)
                {
                    throw new ApiFault(403, "Нельзя изменить другого пользователя");
                }

                call.User["fullName"] = call.Str("fullName");
                call.User["email"] = call.Str("email");
                call.User["dateTimeOffset"] = call.Long("dateTimeOffset");
                return call.User;
            });

            // PostNotificationTokenMethod: one token per app installation.
            app.On(state, "POST", "notifications/token", call =>
            {
                RemoveToken(state, call.Str("appId"));
                state.List("notificationTokens").Add(new JsonObject
                {
                    ["userId"] = call.UserId,
                    ["appId"] = call.Str("appId"),
                    ["token"] = call.Str("token"),
                    ["clientType"] = call.Str("clientType")
                });
                return null;
            });

            // RemoveNotificationTokenMethod
            app.On(state, "DELETE", "notifications/token", call =>
            {
                RemoveToken(state, call.Str("appId"));
                return null;
            });
        }

        private static JsonObject FindUser(ServerState state, string login)
        {
            return state.List("users").OfType<JsonObject>().FirstOrDefault(u =>
                (string)u["userName"] == login
                || (u["_aliases"] as JsonArray)?.Any(a => (string)a == login) == true);
        }

        private static void RemoveToken(ServerState state, string appId)
        {
            var tokens = state.List("notificationTokens");
            foreach (var token in tokens.Where(t => (string)t["appId"] == appId).ToList())
            {
                tokens.Remove(token);
            }
        }
    }
}
