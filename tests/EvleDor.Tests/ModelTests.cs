/*
 * Checks the data models on their own, without a running app: settings read back through a fresh
 * Settings instance, which members of the row classes become SQLite columns, and the display
 * values that recipes, categories, steps and the translate markup extension derive from their
 * fields. The first test points XDG_DATA_HOME at a new temporary folder, so settings stored by
 * other runs cannot show through.
 */
using System;
using System.Linq;
using EvleDor.Helpers;
using SQLite;
using Xunit;

namespace EvleDor.Tests
{
    public class ModelTests
    {
        [Fact]
        public void SettingsOutlastARestart()
        {
            // A fresh temporary folder gives an empty store, so the next line sees the step's
            // default of -1 rather than a value left behind.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory("evledor-").FullName);
            Assert.Equal(-1, new Settings().RecipeCurrentStep);

            var before = new Settings();
            before.User = new TorratecUser { Email = "ana@example.org", Token = "t1", Profile = new UserProfile { UserId = "7", FamilySize = 4, Gender = Gender.Female } };
            before.Recipe = new DBRecipe { Id = "12", Name = "Soupe", Rating = 3 };
            before.RecipeCurrentStep = 2;
            before.IsStepRunning = true;

            // A second instance created after the writes must read every value back, so each value
            // is stored when it is set rather than held only in the instance that set it.
            var after = new Settings();
            Assert.Equal("t1", after.User.Token);
            Assert.Equal("7", after.User.Profile.UserId);
            Assert.Equal(Gender.Female, after.User.Profile.Gender);
            Assert.Equal("Soupe", after.Recipe.Name);
            Assert.Equal(2, after.RecipeCurrentStep);
            Assert.True(after.IsStepRunning);

            // Setting the values back to null, -1 and false clears the store; the last check shows
            // that a null user is stored as null rather than ignored.
            before.User = null;
            before.Recipe = null;
            before.RecipeCurrentStep = -1;
            before.IsStepRunning = false;
            Assert.Null(new Settings().User);
        }

        [Fact]
        public void RowsKeepOnlyStoredMembersInSqlite()
        {
            var db = new SQLiteConnection(":memory:");
            db.CreateTable<DBRecipe>();
            db.CreateTable<DBRecipeSteps>();
            db.CreateTable<DBCategory>();
            db.CreateTable<DBRecipeComments>();
            db.CreateTable<DBRecipeCategories>();

            // Both inserts use Id "1", so the second replaces the first, and the query must find a
            // single row that carries the later name.
            db.InsertOrReplace(new DBRecipe { Id = "1", Name = "Pain", IsFavorite = true, Rating = 2.5 });
            db.InsertOrReplace(new DBRecipe { Id = "1", Name = "Pain complet", IsFavorite = true, Rating = 2.5 });
            var recipe = db.Query<DBRecipe>("SELECT * from DBRecipe WHERE IsFavorite=1").Single();
            Assert.Equal("Pain complet", recipe.Name);

            // The image properties are derived from other fields, so they must not become columns.
            var columns = db.GetTableInfo("DBRecipe").Select(c => c.Name).ToList();
            Assert.DoesNotContain("Star1Image", columns);
            Assert.DoesNotContain("UriImage", columns);
        }

        [Fact]
        public void RecipeStarsFollowTheRating()
        {
            // With a rating of 2.5, the stars up to 2 are full, star 3 is half and star 4 is
            // empty.
            var recipe = new DBRecipe { Rating = 2.5 };
            Assert.Equal("ic_star_full.png", ((Xamarin.Forms.FileImageSource)recipe.Star2Image).File);
            Assert.Equal("ic_star_half.png", ((Xamarin.Forms.FileImageSource)recipe.Star3Image).File);
            Assert.Equal("ic_star_empty.png", ((Xamarin.Forms.FileImageSource)recipe.Star4Image).File);
        }

        [Fact]
        public void CategoryNameFallsBackToTheServerName()
        {
            Assert.Equal("Toutes", new DBCategory { Id = "all", Name = "Toutes" }.LocalizedName);
        }

        [Fact]
        public void StepTextsShowOnlyWhatTheStepSets()
        {
            var plain = new DBRecipeSteps { Step = 1, Instructions = "Couper" };
            Assert.False(plain.ToolProgramVisible);
            Assert.False(plain.TimeSpeedTempVisible);
            // Setting only the minutes is enough to show the time, speed and temperature line.
            Assert.True(new DBRecipeSteps { Minutes = 1 }.TimeSpeedTempVisible);
            Assert.True(new DBRecipeSteps { Program = "CUSTOM" }.ToolProgramVisible);
        }

        [Fact]
        public void TranslateGivesTheResourceTextWithoutAServiceProvider()
        {
            Assert.Equal("Étape", new TranslateExtension { Text = "RecipeStep" }.ProvideValue(null));
        }
    }
}
