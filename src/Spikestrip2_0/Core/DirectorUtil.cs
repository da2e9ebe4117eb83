/*
 * Wraps R2API's DirectorAPI to register monster and interactable spawn cards by category name and
 * optional stage. Known category names map to built-in enums. Any other name becomes a custom
 * category carrying that name. With no stage name, monsters go to every stage, while interactables
 * use a hook that adds the card to any interactable pool containing a category with a matching
 * name.
 */
using R2API;
using static R2API.DirectorAPI;
using RoR2;
using UnityEngine;

namespace Spikestrip2_0.Core
{
	public static class DirectorUtil
	{
		public static void AddMonster(DirectorCard card, string categoryName, string stageName)
		{
			// The switch compares names exactly, so "minibosses" in lower case falls through to a
			// custom category named "minibosses".
			var holder = new DirectorCardHolder
			{
				Card = card,
				MonsterCategory = categoryName switch
				{
					"Basic Monsters" => MonsterCategory.BasicMonsters,
					"Minibosses" => MonsterCategory.Minibosses,
					"Champions" => MonsterCategory.Champions,
					"Special" => MonsterCategory.Special,
					_ => MonsterCategory.Custom,
				},
			};

			if (holder.MonsterCategory == MonsterCategory.Custom)
			{
				holder.CustomMonsterCategory = categoryName;
			}

			// A null or empty stage name means every stage rather than one.
			if (string.IsNullOrEmpty(stageName))
			{
				Helpers.AddNewMonster(holder, false);
			}
			else
			{
				// The raw name is passed both as the parsed stage enum and as the custom name, so
				// names DirectorAPI does not recognise still target that stage.
				Helpers.AddNewMonsterToStage(holder, false, DirectorAPI.ParseInternalStageName(stageName), stageName);
			}
		}

		public static void AddInteractable(DirectorCard card, string categoryName, string stageName)
		{
			var holder = new DirectorCardHolder
			{
				Card = card,
				InteractableCategory = categoryName switch
				{
					"Chests" => InteractableCategory.Chests,
					"Barrels" => InteractableCategory.Barrels,
					"Shrines" => InteractableCategory.Shrines,
					"Drones" => InteractableCategory.Drones,
					"Misc" => InteractableCategory.Misc,
					"Rare" => InteractableCategory.Rare,
					"Duplicator" => InteractableCategory.Duplicator,
					_ => InteractableCategory.Custom,
				}
			};

			if (holder.InteractableCategory == InteractableCategory.Custom)
			{
				holder.CustomInteractableCategory = categoryName;
			}
			
			// Global interactables are added per pool from a callback instead of through a single
			// helper call, so they only join pools that already have a matching category.
			if (string.IsNullOrEmpty(stageName))
			{
				// The category name is resolved once here and captured by the callback that runs
				// for every stage.
				var category = holder.GetCategoryName();
				DirectorAPI.InteractableActions += (pool, stage) =>
				{
					if (!pool)
					{
						return;
					}
					
					Helpers.ForEachPoolEntryInDccsPool(pool, entry =>
					{
						if (!entry.dccs)
						{
							return;
						}

						foreach (var cat in entry.dccs.categories)
						{
							// Matching ignores case, and the break stops the same card from being
							// added twice to one category set.
							if (string.Equals(cat.name, category, System.StringComparison.OrdinalIgnoreCase))
							{
								DirectorAPI.AddCard(entry.dccs, holder);
								break;
							}
						}
					});
				};
			}
			else
			{
				Helpers.AddNewInteractableToStage(holder, DirectorAPI.ParseInternalStageName(stageName), stageName);
			}
		}
	}
}
