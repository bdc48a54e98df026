/*
 * Drives player interactions with a seal through Game.Execute commands (pet, talk, stun, hit,
 * kill) and Game.Run time steps. It then checks the seal's Act, ActStart, Madness01, Stage, HP and
 * hover tips. Settings are changed through Cfg before a seal spawns whenever a test needs a
 * starting madness or a damage value. RunUntil waits for a condition within a time limit.
 */
using EvilSealMF.Example;
using UnityEngine;
using Xunit;

namespace EvilSealMF.Tests
{
    public class PlayerTests : Level
    {
        // A seal 2 m from player 0, outside.
        private static EvilSealAI SealBesidePlayer0()
        {
            EvilSealAI seal = Spawn(20f, 0f);
            // The player moves only after the seal has spawned at x 20, so the gap is 20 − 18 = 2
            // m.
            Game.Move(Player0, 18f, 0f);
            return seal;
        }

        private static void AssertNoReaction(EvilSealAI seal, string command)
        {
            (SealAct, float) before = (seal.Act, seal.ActStart);
            Game.Execute(command);
            Assert.Equal(before, (seal.Act, seal.ActStart));
        }

        [Fact]
        public void Petting_within_8_m_gives_a_reaction_and_madness_but_not_too_soon_from_afar_or_stunned()
        {
            EvilSealAI seal = SealBesidePlayer0();
            Game.Execute("pet 0");
            // The seal picks one of four reactions to a pet, so any of them passes.
            Assert.Contains(seal.Act, new[] { SealAct.PetHappy, SealAct.PetExcited, SealAct.PetFreeze, SealAct.Twitch });
            // Madness01 is a 0–1 fraction, and one pet must add at least 0.01.
            Assert.True(seal.Madness01 >= 0.01f);

            Game.Run(1f);
            // One second after the first pet, a second pet is still too soon and is ignored.
            AssertNoReaction(seal, "pet 0");
            Game.Run(0.3f);
            // By now 1.3 s have passed, but from (20, 8.5) the player is 8.5 m from the seal at
            // (20, 0), just past the 8 m reach.
            Game.Move(Player0, 20f, 8.5f);
            AssertNoReaction(seal, "pet 0");
            Game.Move(Player0, 18f, 0f);
            Game.Execute("stun 2");
            // Back at 2 m, the stun alone is what blocks the reaction.
            AssertNoReaction(seal, "pet 0");
        }

        [Fact]
        public void Talking_gets_a_reply_and_at_stage_4_begging_calms_it_to_0()
        {
            EvilSealAI seal = SealBesidePlayer0();
            Game.Execute("talk 0");
            Assert.Equal(SealAct.Talk, seal.Act);
            // A reply is either an index into SealAssets.Phrases or a special code from
            // TalkSilence to TalkWeird.
            Assert.True(seal.ActVariant < SealAssets.Phrases.Length || (seal.ActVariant >= EvilSealAI.TalkSilence && seal.ActVariant <= EvilSealAI.TalkWeird));

            Object.Destroy(seal.gameObject);
            // A starting madness of 80 is stage 4 under StageOf's bands, so the new seal starts
            // hostile.
            Cfg.StartingMadness.Value = 80f;
            EvilSealAI mad = SealBesidePlayer0();
            Game.Run(0.5f);
            Assert.Equal("Beg for mercy : [LMB]", mad.talkTrigger.hoverTip);
            Game.Execute("talk 0");
            // One beg at stage 4 drops madness to 0, the stage to 1 and the act to PetHappy in the
            // same command.
            Assert.Equal((0f, 1, SealAct.PetHappy), (mad.Madness01, mad.Stage, mad.Act));
            Game.Run(Game.FrameTime);
            // The hover tips revert only on the next frame, after the seal updates.
            Assert.Equal(("Pet the seal : [LMB]", "Talk to the MF : [LMB]"), (mad.petTrigger.hoverTip, mad.talkTrigger.hoverTip));
        }

        [Fact]
        public void At_stage_4_it_hunts_the_local_player_and_hurts_them_by_AttackDamage_outside_the_ship_room()
        {
            Cfg.StartingMadness.Value = 80f;
            Cfg.AttackDamage.Value = 25;
            Game.Move(Player0, 10f, 0f);
            EvilSealAI seal = Spawn(-30f, 0f);
            // The seal starts 40 m from the player (−30 against 10). The condition waits for a
            // chase of player 0 that has lasted more than 1.1 s.
            Assert.True(RunUntil(() => seal.Act == SealAct.Chase && seal.ActPlayer == Player0 && Time.time > 1.1f + seal.ActStart, 10f));
            Collider touch = Player0.GetComponent<Collider>();
            Player0.isInHangarShipRoom = true;
            seal.OnCollideWithPlayer(touch);
            // A collision while the player is flagged as inside the ship room does no damage.
            Assert.Equal(100, Player0.health);
            Player0.isInHangarShipRoom = false;

            Assert.True(RunUntil(() => Player0.health < 100, 15f));
            // Once the flag is cleared, the chase must land a hit; 100 − 25 = 75 shows
            // AttackDamage was applied exactly once.
            Assert.Equal(75, Player0.health);
            Assert.Contains("player 0 takes 25 damage", Output.ToString());
            Assert.Contains("EvilSeal_evil", Output.ToString());
        }

        [Fact]
        public void A_body_nearby_is_walked_to_sniffed_and_then_left_alone()
        {
            // EventFrequency is raised so the corpse visit happens within the time limits. Player
            // 1 dies at (22, 2), about 2.8 m from the seal.
            Cfg.EventFrequency.Value = 10f;
            EvilSealAI seal = SealBesidePlayer0();
            Game.Move(Game.Players[1], 22f, 2f);
            Game.Execute("kill 1");
            Assert.True(RunUntil(() => seal.Act == SealAct.GoToCorpse, 300f));
            Assert.True(RunUntil(() => seal.Act == SealAct.Sniff, 20f));
            // The seal must sniff from within 2.4 m of the body.
            Assert.True(Vector3.Distance(seal.transform.position, Game.Players[1].deadBody.transform.position) < 2.4f);
            Assert.True(RunUntil(() => seal.Act == SealAct.Roam, 10f));
            // After it returns to roaming, the same body draws no second visit for 120 s.
            Assert.False(RunUntil(() => seal.Act == SealAct.GoToCorpse, 120f));
        }

        [Fact]
        public void Hits_lower_HP_and_add_madness_the_last_kills_it_and_a_stun_holds_it_still()
        {
            EvilSealAI seal = SealBesidePlayer0();
            Game.Execute("stun 2");
            Vector3 held = seal.transform.position;
            Game.Run(1f);
            // A stunned seal has zero agent speed and stays exactly where it was.
            Assert.Equal(0f, seal.agent.speed);
            Assert.Equal(held, seal.transform.position);

            float madness = seal.Madness01;
            Game.Execute("hit 0");
            Assert.Equal(4, seal.enemyHP);
            // One hit takes HP from 5 to 4 and adds 0.12 to Madness01, compared to three decimal
            // places.
            Assert.Equal(madness + 0.12f, seal.Madness01, 3);
            // The second command covers the remaining 4 HP, so the seal dies.
            Game.Execute("hit 0 4");
            Assert.Equal(SealAct.Dead, seal.Act);
            Assert.False(seal.petTrigger.interactable || seal.talkTrigger.interactable);
            // The death sound must be the last sound written to the output.
            Assert.Contains("EvilSeal_die", LastSound(Output.ToString()));
        }
    }
}
