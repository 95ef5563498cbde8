/*
 * Drives the dialogue engine through small hand-built nodes and checks the rules that pick the
 * next node and what a node changes. Each test starts a new game, adds dialogue or choice entries
 * to Game.Engine, moves with genAdd, nextNode, option clicks or the skip button, and reads the
 * result from Game.Node, Game.Db and Game.Modes. Check objects are kept and mutated between
 * asserts, so each assert depends on the flags and values set by the lines before it.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules the story jobs rest on: checks, updates of a node, skip stops.</summary>
public class RulesTests
{
    [Fact]
    public void TextAreaChecksFollowTheirFlagsAndTheLastFailureWins()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // Node 50 has a separate redirect for each kind of failed check: 51 when all pass, 53
            // for affection and 54 for items, while the variable check carries its own redirect,
            // 52.
            dialogue gate = new dialogue { node = 50, next_node = 51, text_area_sensitive = true, next_node_affection_fail = 53, next_node_item_fail = 54 };
            Game.Engine.dialogue_prefs.Add(gate);
            // Nodes 51 to 54 are added as plain nodes so that every redirect lands on an existing
            // entry.
            for (int target = 51; target <= 54; target++) Game.Engine.dialogue_prefs.Add(new dialogue { node = target });
            // Re-adds node 50 before every step, so each assert starts from the gate and not from
            // wherever the previous step ended.
            int Advance()
            {
                Game.Engine.genAdd(50, false);
                CE_Dialogue.core.nextNode();
                return Game.Node;
            }

            // Variable 0 holds 5 and is compared with 5; with no comparison flag set the check
            // fails and leads to 52, and checkExactValue then makes 5 == 5 pass.
            Game.Db.custom_variables[0].value = 5;
            variableCheck check = new variableCheck { variableId = 0, valueToCheck = 5, redirectNodeIdOnCheckFail = 52 };
            gate.variableCheck.Add(check);
            Assert.Equal(52, Advance());
            check.checkExactValue = true;
            Assert.Equal(51, Advance());
            check.checkExactValue = false;
            // checkLessThan needs the variable below the target: 5 < 5 fails, then raising the
            // target to 6 passes.
            check.checkLessThan = true;
            Assert.Equal(52, Advance());
            check.valueToCheck = 6;
            Assert.Equal(51, Advance());
            check.checkLessThan = false;
            // checkMoreThan needs it above the target: 5 > 6 fails, 5 > 4 passes.
            check.checkMoreThan = true;
            Assert.Equal(52, Advance());
            check.valueToCheck = 4;
            Assert.Equal(51, Advance());

            // The affection minimum is inclusive: affection 3 against a minimum of 3 passes, while
            // 2 fails to 53.
            gate.affectionsCheck.Add(new affectionCheck { characterId = 0, minimumRequiredAffection = 3 });
            Game.Db.characters[0].current_affection = 3;
            Assert.Equal(51, Advance());
            Game.Db.characters[0].current_affection = 2;
            Assert.Equal(53, Advance());

            Game.Db.characters[0].current_affection = 3;
            gate.itemCheck.Add(0);
            // Appending a second obtained entry with id 0 still leaves the item check failing to
            // 54; only marking items_list[0] obtained lets the node pass to 51.
            Game.Db.items_list.Add(new Items { id = 0, obtained = true });
            Assert.Equal(54, Advance());
            Game.Db.items_list[0].obtained = true;
            Assert.Equal(51, Advance());

            // With the target at 9, 5 > 9 fails and affection 0 fails too, yet the result is 53,
            // so the affection redirect overrides the variable one; clearing the item then makes
            // 54 win over both.
            check.valueToCheck = 9;
            Game.Db.characters[0].current_affection = 0;
            Assert.Equal(53, Advance());
            Game.Db.items_list[0].obtained = false;
            Assert.Equal(54, Advance());
        }
    }

    [Fact]
    public void ChoiceChecksFollowTheirFlagsAndRandomIsOnlyUsedWhenTheyPass()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            Game.Engine.dialogue_prefs.Add(new dialogue { node = 60, dispawn_prev_options = true });
            // The choice uses the same redirect scheme: 61 on success, 62 from the variable check,
            // 63 for affection and 64 for items.
            choice option = new choice { node = 60, next_node = 61, next_node_affection_fail = 63, next_node_item_fail = 64 };
            option.content.Add(new contentInfo { languageId = 0, content = "Gate" });
            Game.Engine.choice_options.Add(option);
            // Re-adds node 60 each time and lets 0.2 seconds run so the option is on screen before
            // it is clicked by its text.
            int Pick()
            {
                Game.Engine.genAdd(60, false);
                Host.Run(0.2f);
                Game.Click(Game.Option("Gate"));
                return Game.Node;
            }

            // Same sequence as for text nodes: no flag fails, exact passes, 5 < 5 fails, 5 < 6
            // passes, 5 > 6 fails.
            Game.Db.custom_variables[0].value = 5;
            variableCheck check = new variableCheck { variableId = 0, valueToCheck = 5, redirectNodeIdOnCheckFail = 62 };
            option.variableCheck.Add(check);
            Assert.Equal(62, Pick());
            check.checkExactValue = true;
            Assert.Equal(61, Pick());
            check.checkExactValue = false;
            check.checkLessThan = true;
            Assert.Equal(62, Pick());
            check.valueToCheck = 6;
            Assert.Equal(61, Pick());
            check.checkLessThan = false;
            check.checkMoreThan = true;
            Assert.Equal(62, Pick());

            check.valueToCheck = 4;
            // Once the variable check passes (5 > 4) the random branch is taken; random_nodes
            // holds only 65, so that is the node reached.
            option.next_is_random = true;
            option.random_nodes.Add(65);
            Assert.Equal(65, Pick());
            // A failing affection check takes precedence over the random branch: in the fresh game
            // character 0 has less than 1 affection, so the result is 63.
            option.affectionsCheck.Add(new affectionCheck { characterId = 0, minimumRequiredAffection = 1 });
            Assert.Equal(63, Pick());
            // Item 1 is appended as obtained, yet the item check fails and 64 replaces 63, so the
            // item redirect is applied after the affection one.
            option.itemCheck.Add(1);
            Game.Db.items_list.Add(new Items { id = 1, obtained = true });
            Assert.Equal(64, Pick());
        }
    }

    [Fact]
    public void ANodeUpdatesAffectionsVariablesAndStatusByTheirRules()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            character[] characters = Game.Db.characters.ToArray();
            characters[0].current_affection = 8;
            characters[1].current_affection = 2;
            Game.Db.custom_variables[0].value = 5;
            Game.Engine.dialogue_prefs.Add(new dialogue
            {
                node = 70,
                affectionsToUpdate =
                {
                    new affectionUpdate { character_id = 0, increase_affection = true, affection = 3 },
                    new affectionUpdate { character_id = 1, descrease_affection = true, affection = 5 },
                    new affectionUpdate { character_id = 2, set_affection = true, affection = 12 },
                },
                alterCustomVariables =
                {
                    new alterCustomVariable { variableId = 0, toSubtract = 2, toAdd = 3 },
                    new alterCustomVariable { variableId = 1, setExactValue = true, toSet = 9, toAdd = 4 },
                },
            });
            Game.Engine.dialogue_prefs.Add(new dialogue
            {
                node = 71,
                affectionsToUpdate = { new affectionUpdate { character_id = 2, set_affection = true, affection = -1 } },
            });

            Game.Engine.genAdd(70, false);
            // Lowering 2 by 5 stops at 0 instead of -3, and setting 12 gives 10; variable 0
            // becomes 5 - 2 + 3 = 6, while for variable 1 setExactValue wins and its toAdd of 4 is
            // not applied, giving 9.
            Assert.Equal(new[] { 8, 0, 10 }, System.Array.ConvertAll(characters, c => c.current_affection));
            Assert.Equal(new[] { 6, 9 }, Game.Db.custom_variables.ConvertAll(v => v.value));
            // Statuses follow the new affections: 8 reads Friend and 0 reads Stranger.
            Assert.Equal("Friend", characters[0].status);
            Assert.Equal("Stranger", characters[1].status);

            // Setting an affection of -1 yields 0.
            Game.Engine.genAdd(71, false);
            Assert.Equal(0, characters[2].current_affection);
        }
    }

    [Fact]
    public void SkipStopsAtNameRequestsAndWithSkipType1AtUnseenNodes()
    {
        using (Game game = new Game())
        {
            game.NewGame();
            // With skipType 1 the skip from node 2 stops on reaching node 12, not yet visited in
            // this game, and switches itself off.
            Game.Db.skipType = 1;
            Game.Goto(2);
            Game.Click("Skip");
            Host.Run(1f);
            Assert.Equal(12, Game.Node);
            Assert.False(Game.Modes.nodeSkipEnabled);

            // With skipType 0 the skip still stops at node 1, where the name form is requested.
            Game.Db.skipType = 0;
            Game.Goto(0);
            Game.Click("Skip");
            Host.Run(1f);
            Assert.Equal(1, Game.Node);
            Assert.False(Game.Modes.nodeSkipEnabled);

            // The name form left open at node 1 is hidden, and node 12 has now been visited, so
            // the same skip from 2 passes it and ends at the choice node 3.
            Game.Find("NameForm").SetActive(false);
            Game.Db.skipType = 1;
            Game.Goto(2);
            Game.Click("Skip");
            Host.Run(1f);
            Assert.Equal(3, Game.Node);
        }
    }
}
