/*
 * Newtonsoft.Json contracts for recipe data: a WPRecipe holds its WPRecipeStep list in Steps, and
 * WPCategory stands alone. Each JsonProperty attribute fixes the wire key, so renaming a C#
 * property leaves the JSON unchanged. A key absent from the JSON leaves its property at the
 * default: null for strings and lists, 0 or false for value types.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvleDor
{
	public class WPCategory
	{
		[JsonProperty("Slug")]
		public string Slug { get; set; }

		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("Description")]
		public string Description { get; set; }

		[JsonProperty("Taxonomy")]
		public string Taxonomy { get; set; }

		/// <summary>
		/// Order is an int, so a missing key reads as 0.
		/// </summary>
		[JsonProperty("Order")]
		public int Order { get; set; }
	}

	public class WPRecipeStep
	{
		[JsonProperty("Step")]
		public int Step { get; set; }

		[JsonProperty("Instructions")]
		public string Instructions { get; set; }

		[JsonProperty("Program")]
		public string Program { get; set; }

		[JsonProperty("Temperature")]
		public string Temperature { get; set; }

		[JsonProperty("Power")]
		public string Power { get; set; }

		[JsonProperty("Speed")]
		public string Speed { get; set; }

		[JsonProperty("Tool")]
		public string Tool { get; set; }

		/// <summary>
		/// Hours, Minutes and Seconds, like the other step settings, arrive as text; nothing here
		/// parses them into numbers.
		/// </summary>
		[JsonProperty("Hours")]
		public string Hours { get; set; }

		[JsonProperty("Minutes")]
		public string Minutes { get; set; }

		[JsonProperty("Seconds")]
		public string Seconds { get; set; }
	}

	public class WPRecipe
	{
		[JsonProperty("Id")]
		public string Id { get; set; }

		[JsonProperty("AuthorId")]
		public string AuthorId { get; set; }

		[JsonProperty("AuthorName")]
		public string AuthorName { get; set; }

		[JsonProperty("DefaultName")]
		public string DefaultName { get; set; }

		[JsonProperty("Content")]
		public string Content { get; set; }

		[JsonProperty("PostName")]
		public string PostName { get; set; }

		[JsonProperty("DateCreated")]
		public string DateCreated { get; set; }

		/// <summary>
		/// CommentCount and RatingCounter are strings, while FavoriteCount below is an int.
		/// </summary>
		[JsonProperty("CommentCount")]
		public string CommentCount { get; set; }

		[JsonProperty("RatingCounter")]
		public string RatingCounter { get; set; }

		/// <summary>
		/// Nullable, so a missing or null rating stays distinguishable from a rating of 0.
		/// </summary>
		[JsonProperty("Rating")]
		public decimal? Rating { get; set; }

		[JsonProperty("IsFavorite")]
		public bool IsFavorite {get; set;}

		[JsonProperty("FavoriteCount")]
		public int FavoriteCount { get; set; }

		[JsonProperty("CookTime")]
		public string CookTime { get; set; }

		/// <summary>
		/// Ingredients and Ingredient map to two different keys and are filled independently.
		/// </summary>
		[JsonProperty("Ingredients")]
		public IList<string> Ingredients { get; set; }

		[JsonProperty("Steps")]
		public IList<WPRecipeStep> Steps { get; set; }

		[JsonProperty("ImageLink")]
		public string ImageLink { get; set; }

		/// <summary>
		/// Held as a single string, not a list.
		/// </summary>
		[JsonProperty("MoreImages")]
		public string MoreImages {get;set;}

		[JsonProperty("PreparationTime")]
		public string PreparationTime { get; set; }

		[JsonProperty("ReadyIn")]
		public string ReadyIn { get; set; }

		[JsonProperty("Servings")]
		public string Servings { get; set; }

		[JsonProperty("NrPersons")]
		public string NrPersons { get; set; }

		/// <summary>
		/// These taxonomy fields arrive as string lists. An absent key leaves the list null, so
		/// callers must check it before enumerating.
		/// </summary>
		[JsonProperty("SkillLevel")]
		public IList<string> SkillLevel { get; set; }

		[JsonProperty("Course")]
		public IList<string> Course { get; set; }

		[JsonProperty("RecipeType")]
		public IList<string> RecipeType { get; set; }

		[JsonProperty("Cuisine")]
		public IList<string> Cuisine { get; set; }

		[JsonProperty("Calories")]
		public IList<string> Calories { get; set; }

		[JsonProperty("Ingredient")]
		public IList<string> Ingredient { get; set; }

		[JsonProperty("Url")]
		public string Url { get; set; }

		[JsonProperty("PreparationTimeCategory")]
		public string PreparationTimeCategory { get; set; }

		[JsonProperty("Origin")]
		public string Origin { get; set; }

		[JsonProperty("CodedRecipe")]
		public bool CodedRecipe {get;set;}

		[JsonProperty("CodedBy")]
		public string CodedBy {get;set;}
	}
}
