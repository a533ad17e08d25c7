using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using RoR2;
using UnityEngine;

namespace BriteFenMods.CustomItemDisplays
{
    /// <summary>
    /// Gives a model the item display rules of the skin applied to it, and its default rules back when the
    /// skin has none of its own.
    /// </summary>
    public class CustomItemDisplayManager
    {
        public ManualLogSource InstanceLogger { get; set; }

        /// <summary>
        /// Skin name token, then item name, to the rules that replace that item's default ones.
        /// </summary>
        public Dictionary<string, Dictionary<string, ItemDisplayRule[]>> CustomDisplays { get; } = new Dictionary<string, Dictionary<string, ItemDisplayRule[]>>();

        /// <summary>
        /// Each model's rule set as it was before the first skin was applied to it here.
        /// </summary>
        private readonly Dictionary<CharacterModel, ItemDisplayRuleSet> defaultRuleSets = new Dictionary<CharacterModel, ItemDisplayRuleSet>();

        public void SkinDefApply(Action<SkinDef, GameObject> orig, SkinDef self, GameObject modelObject)
        {
            orig(self, modelObject);
            var characterModel = modelObject.GetComponent<CharacterModel>();
            if (!characterModel)
            {
                return;
            }
            if (!defaultRuleSets.TryGetValue(characterModel, out var defaultRuleSet))
            {
                defaultRuleSet = defaultRuleSets[characterModel] = characterModel.itemDisplayRuleSet;
            }
            characterModel.itemDisplayRuleSet = CustomDisplays.TryGetValue(self.nameToken, out var displays) ? WithCustomRules(defaultRuleSet, displays) : defaultRuleSet;
        }

        /// <summary>
        /// A copy of the default rule set in which each item that the skin names has the skin's rules, a rule
        /// without a follower prefab taking the one of the item's default rule.
        /// </summary>
        private static ItemDisplayRuleSet WithCustomRules(ItemDisplayRuleSet defaultRuleSet, Dictionary<string, ItemDisplayRule[]> displays)
        {
            var ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.keyAssetRuleGroups = defaultRuleSet.keyAssetRuleGroups.Select(group =>
            {
                if (displays.TryGetValue(group.keyAsset.name, out var rules))
                {
                    var defaultFollowerPrefab = group.displayRuleGroup.rules.FirstOrDefault().followerPrefab;
                    group.displayRuleGroup.rules = rules.Select(rule =>
                    {
                        rule.followerPrefab = rule.followerPrefab ? rule.followerPrefab : defaultFollowerPrefab;
                        return rule;
                    }).ToArray();
                }
                return group;
            }).ToArray();
            return ruleSet;
        }
    }
}
