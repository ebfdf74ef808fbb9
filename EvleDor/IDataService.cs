/*
 * Declares the app's data layer: account actions (register, login, password reset and change,
 * profile update, account deletion, logout), recipe steps and comments fetched by recipe id, image
 * and comment upload, user product reads and updates, and a database sync whose finish is reported
 * through IsSyncCompleted. Each action returns a Task, and most report success as a bool.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;

namespace EvleDor
{
    public interface IDataService
    {
        Task<bool> UserRegister(string email, Action<bool> setLoginMode);
        Task<bool> UserRegister(TorratecUser user);
        Task<bool> UserResetPassword(string email);
        Task<bool> UserLogin(string email, string password);
        Task<bool> DeleteAccount();
        Task<bool> UserChangePassword(string new_password);
        Task<bool> UserUpdateProfile(UserProfile new_profile);
        Task<string> UploadImage(byte[] image, string filePath);
        Task<bool> UploadComment(string recipeId, string comment);
        Task<bool> UpdateRecipeStatistics(DBRecipe recipe);
        Task UserLogout(bool localOnly);
        Task<List<DBCategory>> GetCategories();
        Task<List<DBRecipeSteps>> GetRecipeSteps(string recipeId);
        Task<List<DBRecipeComments>> GetRecipeComments(string recipeId);
        Task<List<DBUserProduct>> GetUserProducts();
        Task<bool> UpdateProduct(DBUserProduct product);
        bool IsSyncCompleted { get; }
        /// <summary>
        /// force_refresh defaults to false, so callers that omit it get the non-forced sync.
        /// </summary>
        Task SyncDB(bool force_refresh = false);
        /// <summary>
        /// Exposes the sqlite-net async connection so callers can query local tables directly.
        /// </summary>
        SQLiteAsyncConnection DbConn { get; }
    }
}
