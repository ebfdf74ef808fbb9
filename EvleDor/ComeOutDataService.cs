/*
 * Talks to the JSON web backend over one HttpClient and copies its replies into the local SQLite
 * tables that the pages read. Every backend call goes through Request, which adds the signed-in
 * user's bearer token from Settings, turns a failed or unreachable request into null and posts the
 * error text to the main thread; Get adds JSON decoding on top of it. Account state lives in
 * Settings.Current.User, which Request reads on each call, so login must come before the
 * authorized calls. SyncDB runs the category, recipe and product fetches one at a time under a
 * semaphore and writes each set of tables in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvleDor.Helpers;
using EvleDor.Resx;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// The app's data service: accounts, recipes, comments and products from the web backend,
    /// kept in the local SQLite database that the pages read. A failure returns false (or null)
    /// and is reported through the "error" message; nothing throws, since several callers do not
    /// await their call.
    /// </summary>
    public class ComeOutDataService : IDataService
    {
        public const string BlogAddress = "https://www.smartkitchen.example/blog";
        public const string MailTo = "support@smartkitchen.example";
        public const string WebsiteMinerex = "https://www.minerex.example";
        public const string WebsiteIxtanor = "https://www.ixtanor.example";

        const string GuestEmail = "guest@demo-app.example";

        /// <summary>
        /// The backend's address; the environment variable EVLEDOR_BACKEND_URL points it at
        /// another server.
        /// </summary>
        static readonly Uri BackendAddress = new Uri(Environment.GetEnvironmentVariable("EVLEDOR_BACKEND_URL") ?? "https://www.smartkitchen.example/wp-json/evledor/v1/");

        /// <summary>
        /// One client serves every call. BackendAddress ends in a slash, so a relative path like
        /// "auth/login" is appended to it, and a reply slower than 30 seconds ends in an exception
        /// that Request treats as offline.
        /// </summary>
        readonly HttpClient client = new HttpClient { BaseAddress = BackendAddress, Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Starts with its single slot free; SyncDB takes the slot without waiting, so only one
        /// sync runs at a time.
        /// </summary>
        readonly SemaphoreSlim syncLock = new SemaphoreSlim(1, 1);

        public ComeOutDataService()
        {
            // The platform's ISQLite implementation supplies the connection that every query here
            // uses.
            DbConn = DependencyService.Get<ISQLite>().GetConnection();
            // Created at once, since SmartCookService reads DBRecipeSteps while the app starts.
            DbConn.CreateTablesAsync<DBRecipe, DBRecipeSteps, DBCategory, DBRecipeComments, DBRecipeCategories>().Wait();
            // Blocking on Wait keeps the constructor from returning before the tables exist.
            DbConn.CreateTableAsync<DBUserProduct>().Wait();
        }

        public SQLiteAsyncConnection DbConn { get; }

        /// <summary>
        /// Cleared when a sync starts and on logout; set only once a sync has stored the recipes
        /// and fetched the products.
        /// </summary>
        public bool IsSyncCompleted { get; private set; }

        #region Backend calls

        static void ReportError(string text)
        {
            // Posted to the main thread, since Request and SyncDB may finish off it; subscribers
            // to "error" receive the text.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(MessageBroadcaster.Instance, "error", text));
        }

        static HttpContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// Sends a request, with the signed-in user's token when authorized, and returns the reply's
        /// text, or null after reporting errorText (the offline text when the backend cannot be
        /// reached, the token text when it refuses the token). A null errorText fails silently, and
        /// so does a refused token that is no longer the signed-in user's: the user logged out.
        /// </summary>
        async Task<string> Request(HttpMethod method, string path, HttpContent content, string errorText, bool authorized = true)
        {
            // The token is read once, before sending, so that after the reply it can be compared
            // with the current user's token.
            var token = authorized ? Settings.Current.User?.Token : null;
            try
            {
                using (var request = new HttpRequestMessage(method, path) { Content = content })
                {
                    if (token != null)
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    using (var response = await client.SendAsync(request))
                    {
                        if (response.IsSuccessStatusCode)
                            return await response.Content.ReadAsStringAsync();
                        // A 401 counts as a refused token only if a token was sent; unauthorized
                        // calls such as login report their own errorText instead.
                        var refused = response.StatusCode == HttpStatusCode.Unauthorized && token != null;
                        // If the user signed out or signed in again during the call, the stored
                        // token no longer matches the one sent, and the refusal stays silent.
                        if (errorText != null && !(refused && token != Settings.Current.User?.Token))
                            ReportError(refused ? AppResources.MessageErrorTokenNotValid : errorText);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, from no network to the timeout's cancellation, reports the
                // offline text rather than errorText.
                if (errorText != null)
                    ReportError(AppResources.MessageOfflineText);
            }
            return null;
        }

        async Task<T> Get<T>(string path, string errorText) where T : class
        {
            var json = await Request(HttpMethod.Get, path, null, errorText);
            // A failed request passes its null through; callers check for it before touching the
            // database.
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        #endregion

        #region Account

        public async Task<bool> UserLogin(string email, string password)
        {
            // Sent without a token; any failure, whatever its status, shows the user-not-valid
            // text.
            var json = await Request(HttpMethod.Post, "auth/login", Json(new { Email = email, Password = password }), AppResources.MessageUserNotValid, false);
            if (json == null)
                return false;

            var reply = JsonConvert.DeserializeObject<WPLoginResponse>(json);
            // Replaces the stored user, so every later authorized call sends this token. The guest
            // flag comes from comparing the typed email with GuestEmail, ignoring case.
            Settings.Current.User = new TorratecUser
            {
                Email = reply.UserEmail,
                Token = reply.Token,
                IsGuest = string.Equals(email, GuestEmail, StringComparison.OrdinalIgnoreCase),
                Profile = ToUserProfile(reply.Profile)
            };
            return true;
        }

        public async Task<bool> UserRegister(TorratecUser user)
        {
            // Registration is sent unsigned, with the profile converted to the backend's shape.
            var json = await Request(HttpMethod.Post, "auth/register", Json(new { user.Email, user.Password, Profile = ToWPProfile(user.Profile) }), AppResources.MessageErrorGeneric, false);
            // Counts as registered only when the reply's Register.Status is 201 (Created); a
            // missing Register gives false.
            return json != null && JsonConvert.DeserializeObject<WPRegistrationOutput>(json).Register?.Status == (int)HttpStatusCode.Created;
        }

        /// <summary>
        /// An account needs a password, which this form lacks: nothing is registered, and the
        /// caller is told to switch to its login mode.
        /// </summary>
        public Task<bool> UserRegister(string email, Action<bool> setLoginMode)
        {
            setLoginMode?.Invoke(true);
            return Task.FromResult(false);
        }

        public async Task<bool> UserResetPassword(string email)
        {
            // Sent unsigned; the reply's content is not read, only whether the request succeeded.
            return await Request(HttpMethod.Post, "auth/reset", Json(new { Email = email }), AppResources.MessageUserNotValid, false) != null;
        }

        public async Task<bool> UserChangePassword(string new_password)
        {
            return await Request(HttpMethod.Post, "users/me/password", Json(new { Password = new_password }), AppResources.MessageErrorChangePassword) != null;
        }

        public async Task<bool> UserUpdateProfile(UserProfile new_profile)
        {
            return await Request(HttpMethod.Post, "users/me/profile", Json(ToWPProfile(new_profile)), AppResources.MessageErrorUpdateProfile) != null;
        }

        public async Task<bool> DeleteAccount()
        {
            // Only the backend call happens here; the local session and tables are left as they
            // are.
            return await Request(HttpMethod.Delete, "users/me", null, AppResources.MessageErrorGeneric) != null;
        }

        /// <summary>
        /// Returns the absolute address the backend serves the image at.
        /// </summary>
        public async Task<string> UploadImage(byte[] image, string filePath)
        {
            var content = new ByteArrayContent(image);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Only the file name is sent, so a path ending in "pictures/cake.jpg" becomes
            // "cake.jpg".
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = System.IO.Path.GetFileName(filePath) };
            var json = await Request(HttpMethod.Post, "media", content, AppResources.MessageErrorUploadImage);
            // The reply's Url member is read into an anonymous type; Json.NET matches the member
            // name without regard to case.
            return json == null ? null : JsonConvert.DeserializeAnonymousType(json, new { Url = "" }).Url;
        }

        /// <summary>
        /// Forgets the session, and unless localOnly tells the backend first. What belonged to the
        /// user (favourites, products, comments, recipe progress) is cleared with it.
        /// </summary>
        public async Task UserLogout(bool localOnly)
        {
            // The backend is told first, while the token is still in Settings for Request to send.
            // A failure is silent, and the local sign-out goes ahead anyway.
            if (!localOnly && Settings.Current.User != null)
                await Request(HttpMethod.Post, "auth/logout", null, null);

            Settings.Current.User = null;
            Settings.Current.Recipe = null;
            Settings.Current.RecipeCurrentStep = -1;
            Settings.Current.IsStepRunning = false;
            IsSyncCompleted = false;
            // Recipe rows stay; only their favourite flag is cleared.
            await DbConn.ExecuteAsync("UPDATE DBRecipe SET IsFavorite = 0");
            await DbConn.DeleteAllAsync<DBUserProduct>();
            await DbConn.DeleteAllAsync<DBRecipeComments>();
        }

        static UserProfile ToUserProfile(WPProfile profile)
        {
            profile = profile ?? new WPProfile();
            // A missing or unparsable birthday leaves DateTime.MinValue, which ToWPProfile sends
            // back as null, so the round trip keeps it empty.
            DateTime.TryParse(profile.Birthday, CultureInfo.InvariantCulture, DateTimeStyles.None, out var birthday);
            return new UserProfile
            {
                UserId = profile.UserId,
                FirstName = profile.FirstName,
                LastName = profile.LastName,
                DisplayName = profile.DisplayName,
                Location = profile.Location,
                City = profile.City,
                Country = profile.Country,
                FamilySize = profile.FamilySize,
                Gender = (Gender)profile.Gender,
                Birthday = birthday,
                ProfilePicture = profile.ProfilePicture,
                Machine_SN = profile.Machine_SN,
                PhoneNumber = profile.PhoneNumber,
                Product = profile.Product
            };
        }

        static WPProfile ToWPProfile(UserProfile profile)
        {
            // A null profile is sent with empty fields rather than failing.
            profile = profile ?? new UserProfile();
            // Gender travels as its integer value and the birthday as invariant yyyy-MM-dd text.
            return new WPProfile
            {
                UserId = profile.UserId,
                FirstName = profile.FirstName,
                LastName = profile.LastName,
                DisplayName = profile.DisplayName,
                Location = profile.Location,
                City = profile.City,
                Country = profile.Country,
                FamilySize = profile.FamilySize,
                Gender = (int)profile.Gender,
                Birthday = profile.Birthday == DateTime.MinValue ? null : profile.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ProfilePicture = profile.ProfilePicture,
                Machine_SN = profile.Machine_SN,
                PhoneNumber = profile.PhoneNumber,
                Product = profile.Product
            };
        }

        #endregion

        #region Recipes

        public async Task<bool> UploadComment(string recipeId, string comment)
        {
            return await Request(HttpMethod.Post, $"recipes/{recipeId}/comments", Json(new { Comment = comment }), AppResources.MessageErrorGeneric) != null;
        }

        /// <summary>
        /// Sends the recipe's favourite flag; the local row then takes it with the new count.
        /// </summary>
        public async Task<bool> UpdateRecipeStatistics(DBRecipe recipe)
        {
            // The caller sets IsFavorite before calling; the local row is left untouched unless
            // the backend accepts the change.
            var json = await Request(HttpMethod.Post, $"recipes/{recipe.Id}/favorite", Json(new { recipe.IsFavorite }), AppResources.MessageErrorGeneric);
            if (json == null)
                return false;
            // The reply's FavoriteCount replaces the local count, and then the whole row, flag
            // included, is written back.
            recipe.FavoriteCount = JsonConvert.DeserializeAnonymousType(json, new { FavoriteCount = 0 }).FavoriteCount;
            await DbConn.UpdateAsync(recipe);
            return true;
        }

        public async Task<List<DBCategory>> GetCategories()
        {
            var categories = await Get<List<WPCategory>>("categories", AppResources.MessageErrorGeneric);
            if (categories == null)
                return null;
            // The slug becomes the Id, matching the slugs that recipes use for their categories in
            // SyncDB.
            var rows = categories.Select(c => new DBCategory { Id = c.Slug, Name = c.Name, Taxonomy = c.Taxonomy, Order = c.Order }).ToList();
            // Delete and insert share one transaction, so a failure leaves the old categories in
            // place.
            await DbConn.RunInTransactionAsync(db =>
            {
                db.DeleteAll<DBCategory>();
                db.InsertAll(rows);
            });
            return rows;
        }

        /// <summary>
        /// Stores the recipe's steps in place of the ones kept, since the page and the machine read
        /// them from the database, and returns them in step order.
        /// </summary>
        public async Task<List<DBRecipeSteps>> GetRecipeSteps(string recipeId)
        {
            var steps = await Get<List<WPRecipeStep>>($"recipes/{recipeId}/steps", AppResources.MessageErrorGeneric);
            if (steps == null)
                return null;
            // Sorted by step number whatever the reply's order; the text fields become integers
            // through Number.
            var rows = steps.OrderBy(s => s.Step).Select(s => new DBRecipeSteps
            {
                RecipeId = recipeId,
                Step = s.Step,
                Instructions = s.Instructions,
                Program = s.Program,
                Tool = Number(s.Tool),
                Hours = Number(s.Hours),
                Minutes = Number(s.Minutes),
                Seconds = Number(s.Seconds),
                Speed = Number(s.Speed),
                Temperature = Number(s.Temperature),
                Power = Number(s.Power)
            }).ToList();
            await DbConn.RunInTransactionAsync(db =>
            {
                // Only this recipe's steps are replaced; the steps of other recipes stay.
                db.Execute("DELETE FROM DBRecipeSteps WHERE RecipeId = ?", recipeId);
                db.InsertAll(rows);
            });
            return rows;
        }

        /// <summary>
        /// Accepts whole numbers only: "12" gives 12, while "", null or "1.5" give 0.
        /// </summary>
        static int Number(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        public async Task<List<DBRecipeComments>> GetRecipeComments(string recipeId)
        {
            var comments = await Get<List<DBRecipeComments>>($"recipes/{recipeId}/comments", AppResources.MessageErrorGeneric);
            if (comments == null)
                return null;
            // Each row is tagged with the recipe so that the next fetch's delete by RecipeId finds
            // it.
            comments.ForEach(c => c.RecipeId = recipeId);
            await DbConn.RunInTransactionAsync(db =>
            {
                db.Execute("DELETE FROM DBRecipeComments WHERE RecipeId = ?", recipeId);
                db.InsertAll(comments);
            });
            return comments;
        }

        #endregion

        #region Products

        /// <summary>
        /// The catalogue with the user's own data; purchase dates are kept as the culture's short
        /// date, as the product page writes them.
        /// </summary>
        public async Task<List<DBUserProduct>> GetUserProducts()
        {
            var products = await Get<List<DBUserProduct>>("products", AppResources.MessageErrorGeneric);
            if (products == null)
                return null;
            foreach (var product in products)
            {
                // Parsed with the invariant culture, then written with the current culture's "d"
                // pattern; an empty or unparsable date becomes null.
                product.PurchaseDate = DateTime.TryParse(product.PurchaseDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.ToString("d") : null;
            }
            await DbConn.RunInTransactionAsync(db =>
            {
                db.DeleteAll<DBUserProduct>();
                db.InsertAll(products);
            });
            return products;
        }

        public async Task<bool> UpdateProduct(DBUserProduct product)
        {
            // Parsing with the current culture reverses the "d" form that GetUserProducts writes,
            // and yyyy-MM-dd is sent; an unparsable date is sent as null.
            var purchased = DateTime.TryParse(product.PurchaseDate, out var date) ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
            return await Request(HttpMethod.Post, $"products/{product.Slug}", Json(new { product.UserHasProduct, product.Machine_SN, PurchaseDate = purchased }), AppResources.MessageErrorGeneric) != null;
        }

        #endregion

        #region Sync

        /// <summary>
        /// Fills the local tables from the backend: categories, recipes with their category links,
        /// and products. A forced sync first empties the recipe tables, so recipes gone from the
        /// backend go too; otherwise rows are replaced by id. A sync already running makes a second
        /// call return at once. "sync_completed" is sent at the end, whatever the outcome.
        /// </summary>
        public async Task SyncDB(bool force_refresh = false)
        {
            // A zero timeout returns false at once when another sync holds the slot; this early
            // return sends no "sync_completed".
            if (!await syncLock.WaitAsync(0))
                return;
            IsSyncCompleted = false;
            try
            {
                // The fetches run one after another; GetCategories has already stored the
                // categories even if the recipe fetch then fails.
                var categories = await GetCategories();
                var recipes = await Get<List<WPRecipe>>("recipes", AppResources.MessageErrorGeneric);
                // Products are the signed-in user's; one who signed out meanwhile has none to fetch.
                var products = Settings.Current.User == null ? null : await GetUserProducts();
                if (categories != null && recipes != null)
                {
                    // Category ids must be unique: a duplicate makes ToDictionary throw, which the
                    // catch below reports.
                    var names = categories.ToDictionary(c => c.Id, c => c.Name);
                    var rows = recipes.Select(r => ToDBRecipe(r, names)).ToList();
                    // Distinct keeps one link per category for each recipe when a slug appears in
                    // more than one list.
                    var links = recipes.SelectMany(r => CategoryIds(r).Distinct().Select(id => new DBRecipeCategories { RecipeId = r.Id, CategoryId = id })).ToList();
                    await DbConn.RunInTransactionAsync(db =>
                    {
                        if (force_refresh)
                            db.DeleteAll<DBRecipe>();
                        // The links are always rebuilt in full. Without force_refresh, recipe rows
                        // are replaced by Id, and rows for recipes missing from the reply remain.
                        db.DeleteAll<DBRecipeCategories>();
                        foreach (var row in rows)
                            db.InsertOrReplace(row);
                        db.InsertAll(links);
                    });
                    // When the recipes are stored but the products are missing, as for a
                    // signed-out user, the flag stays false.
                    IsSyncCompleted = products != null;
                }
            }
            catch (Exception)
            {
                // Any exception in the fetches, the mapping or the transaction ends up here and
                // shows the generic error.
                ReportError(AppResources.MessageErrorGeneric);
            }
            finally
            {
                // Released before the message goes out, so a subscriber can start another sync at
                // once.
                syncLock.Release();
            }
            // Placed outside the try, so the message is sent after success, failure or a caught
            // exception alike.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(MessageBroadcaster.Instance, "sync_completed"));
        }

        static IEnumerable<string> CategoryIds(WPRecipe recipe)
        {
            var lists = new[] { recipe.Course, recipe.Cuisine, recipe.SkillLevel, recipe.Calories, recipe.Ingredient, recipe.RecipeType };
            var ids = lists.Where(l => l != null).SelectMany(l => l);
            // For example, Course ["soup"], Cuisine null, SkillLevel ["easy"] and
            // PreparationTimeCategory "quick" give soup, easy, quick.
            return string.IsNullOrEmpty(recipe.PreparationTimeCategory) ? ids : ids.Append(recipe.PreparationTimeCategory);
        }

        static DBRecipe ToDBRecipe(WPRecipe recipe, Dictionary<string, string> names)
        {
            // Slugs are shown by category name where the name is known, else as themselves:
            // ["soup", "x"] with soup named Soup gives "Soup, x".
            string Names(IList<string> slugs) => slugs == null ? null : string.Join(", ", slugs.Select(s => names.TryGetValue(s, out var name) ? name : s));
            return new DBRecipe
            {
                Id = recipe.Id,
                UserId = recipe.AuthorId,
                Name = recipe.DefaultName,
                Author = recipe.AuthorName,
                ImageLink = recipe.ImageLink,
                Ingredients = recipe.Ingredients == null ? null : JsonConvert.SerializeObject(recipe.Ingredients),
                CodedRecipe = recipe.CodedRecipe,
                IsFavorite = recipe.IsFavorite,
                FavoriteCount = recipe.FavoriteCount,
                Rating = (double)(recipe.Rating ?? 0),
                Course = Names(recipe.Course),
                Cuisine = Names(recipe.Cuisine),
                SkillLevel = Names(recipe.SkillLevel),
                ReadyIn = recipe.ReadyIn,
                NrPersons = recipe.NrPersons
            };
        }

        #endregion
    }
}
