/*
 * Checks a seal's own behaviour after spawning: its setup from AI nodes, settings and the
 * bestiary, and the MaxSeals cap shared by both types. It also covers madness stage changes,
 * stage-one idle acts and their sounds, limits inside the ship, despawning at round end, speech
 * text, and model changes. Game.Spawn(bool) can return null when a spawn is refused, and the
 * inherited Spawn places a seal at a position. Several tests raise EventFrequency so random acts
 * occur within RunUntil's time limits.
 */
using System.Linq;
using EvilSealMF.Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace EvilSealMF.Tests
{
    public class SealTests : Level
    {
        private static Transform Bone(EvilSealAI seal, string name) =>
            seal.GetComponentsInChildren<Transform>(includeInactive: true).First(t => t.name == name);

        [Fact]
        public void A_spawned_seal_is_set_up_from_its_nodes_settings_and_the_bestiary()
        {
            EvilSealAI seal = Game.Spawn(true);
            Assert.True(seal.isOutside);
            // Assert.Same requires the round manager's own node array, not a copy with the same
            // nodes.
            Assert.Same(RoundManager.Instance.outsideAINodes, seal.allAINodes);
            Assert.Equal(5, seal.enemyHP);
            // The scan node's creatureScanID equals the bestiary node's creatureFileID, which
            // links a scan to the shared entry.
            Assert.Equal(Plugin.InfoNode.creatureFileID, seal.scanNode.creatureScanID);
            Assert.Same(SealAssets.GetMaterial(SealAssets.MatSkin), Bone(seal, "Body").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Same(SealAssets.GetMaterial(SealAssets.MatTongue), Bone(seal, "Tongue").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Same(StartOfRound.Instance.speakerAudioSource.outputAudioMixerGroup, seal.creatureVoice.outputAudioMixerGroup);
            Assert.Equal(0.5f, seal.creatureSFX.volume);
            Assert.NotNull(seal.GetComponentInChildren<TextMeshPro>());
            Assert.Equal(SealAct.Roam, seal.Act);
            // A seal that is roaming already has a search running.
            Assert.True(seal.currentSearch.inProgress);

            // An outdoor type standing in the facility roams the facility's nodes.
            EvilSealAI lost = Spawn(Game.FacilityX + 60f, 0f);
            // isOutside and the node set follow where the seal stands, not the type it was spawned
            // as.
            Assert.False(lost.isOutside);
            Assert.Same(RoundManager.Instance.insideAINodes, lost.allAINodes);
        }

        [Fact]
        public void Indoor_and_outdoor_seals_share_MaxSeals_and_a_weight_of_0_blocks_a_type()
        {
            EvilSealAI first = Game.Spawn(true);
            Assert.NotNull(Game.Spawn(false));
            Assert.NotNull(Game.Spawn(false));
            // With the default MaxSeals of 3, one outdoor and two indoor seals fill the cap, and a
            // fourth of either type is refused.
            Assert.Null(Game.Spawn(true));
            Assert.Null(Game.Spawn(false));

            first.NetworkObject.Despawn();
            // Despawning one seal frees a slot for the next spawn.
            Assert.NotNull(Game.Spawn(true));

            Cfg.IndoorSpawnWeight.Value = 0;
            Game.Seals.Last().AI.NetworkObject.Despawn();
            // After a slot is freed, weight 0 blocks the indoor type (false) while the outdoor
            // type (true) still spawns.
            Assert.Null(Game.Spawn(false));
            Assert.NotNull(Game.Spawn(true));
        }

        [Fact]
        public void Madness_rises_through_the_stages_with_Transform_and_MADNESS_at_stage_4()
        {
            // 24.9 is just under the stage-2 edge at 25, so rising madness crosses it within a few
            // seconds.
            Cfg.StartingMadness.Value = 24.9f;
            EvilSealAI seal = Spawn(30f, 0f);
            Assert.Equal(1, seal.Stage);
            Assert.True(RunUntil(() => seal.Stage == 2, 5f));
            // The Transform act carries the stage it entered as its variant.
            Assert.Equal((SealAct.Transform, 2), (seal.Act, seal.ActVariant));
            Assert.Contains("EvilSeal_transform volume 0.50", LastSound(Output.ToString()));

            // 74.9 is just under 75, the edge of stage 4.
            Cfg.StartingMadness.Value = 74.9f;
            EvilSealAI mad = Spawn(-30f, 0f);
            Assert.True(RunUntil(() => mad.Stage == 4, 5f));
            Assert.Equal(SealAct.Transform, mad.Act);
            Assert.Equal("MADNESS!!!", mad.GetComponentInChildren<TextMeshPro>().text);
            Assert.Contains("EvilSeal_evil", LastSound(Output.ToString()));
        }

        [Fact]
        public void A_roaming_seal_picks_acts_of_its_stage_each_with_its_sound()
        {
            Cfg.EventFrequency.Value = 10f;
            EvilSealAI seal = Spawn(30f, 0f);
            SealAct[] stageOne = { SealAct.Roam, SealAct.HeadTilt, SealAct.StareWall, SealAct.Pancake, SealAct.Twitch };
            // The lambda asserts on every step that the act stays within stage one's set. It stops
            // at the first HeadTilt or Pancake.
            Assert.True(RunUntil(() =>
            {
                Assert.Contains(seal.Act, stageOne);
                return seal.Act == SealAct.HeadTilt || seal.Act == SealAct.Pancake;
            }, 60f));
            // A Pancake plays on the SFX source, while a HeadTilt plays a squeak on the voice
            // source.
            Assert.Contains(seal.Act == SealAct.Pancake ? "SFX: EvilSeal_pancake" : "Voice: EvilSeal_squeak", LastSound(Output.ToString()));
        }

        [Fact]
        public void Inside_the_ship_a_seal_only_roams_and_it_despawns_when_the_round_ends()
        {
            Cfg.EventFrequency.Value = 100f;
            EvilSealAI aboard = Spawn(30f, 0f);
            EvilSealAI outside = Spawn(-30f, 0f);
            Game.Run(7f);
            for (int i = 0; i < 60; i++)
            {
                // The seal is put back at the origin, which this test treats as inside the ship,
                // on every frame. The first five frames are skipped so an act already under way
                // can end.
                aboard.transform.position = Vector3.zero;
                Game.Run(Game.FrameTime);
                if (i > 4) Assert.Equal(SealAct.Roam, aboard.Act);
            }

            Game.Round.shipIsLeaving = true;
            Game.Run(Game.FrameTime);
            // Unity's overloaded == reports a destroyed object as null. Only the seal aboard is
            // removed when the ship starts leaving; the outside one waits for Game.Leave.
            Assert.True(aboard == null);
            Assert.False(outside == null);
            Game.Leave();
            Assert.True(outside == null);
        }

        [Fact]
        public void Speech_text_shows_a_phrase_facing_the_camera_then_hides()
        {
            EvilSealAI seal = Spawn(20f, 0f);
            Game.Move(Player0, 18f, 0f);
            TextMeshPro text = seal.GetComponentInChildren<TextMeshPro>();
            // The loop talks up to 20 times, 1.3 s apart, until a reply is a phrase index rather
            // than a special code.
            for (int i = 0; i < 20 && !(seal.Act == SealAct.Talk && seal.ActVariant < SealAssets.Phrases.Length); i++)
            {
                Game.Run(1.3f);
                Game.Execute("talk 0");
            }
            Assert.Equal(SealAssets.Phrases[seal.ActVariant], text.text);
            Game.Run(Game.FrameTime);
            Vector3 fromCamera = (text.transform.position - StartOfRound.Instance.activeCamera.transform.position).normalized;
            // After one frame, the text's forward axis must match the direction from the camera to
            // the text within 0.01, so it faces the camera.
            Assert.True(Vector3.Distance(text.transform.rotation * Vector3.forward, fromCamera) < 0.01f);
            Game.Run(2.7f);
            // The text is cleared to an empty string once the phrase has shown for a few seconds.
            Assert.Equal("", text.text);
        }

        [Fact]
        public void The_model_flattens_for_a_Pancake_and_the_eyes_turn_yellow_at_stage_4()
        {
            Cfg.EventFrequency.Value = 10f;
            EvilSealAI seal = Spawn(30f, 0f);
            Vector3 rest = Bone(seal, "Body").localScale;
            // The wait lasts until the Pancake has run for 0.8 s, so the squash is fully applied.
            // Height must fall below half and width rise above 1.5 times.
            Assert.True(RunUntil(() => seal.Act == SealAct.Pancake && Time.time - seal.ActStart > 0.8f, 300f));
            Vector3 squashed = Bone(seal, "Body").localScale;
            Assert.True(squashed.y < rest.y * 0.5f && squashed.x > rest.x * 1.5f);

            MeshRenderer eye = Bone(seal, "EyeL").GetComponent<MeshRenderer>();
            Assert.Same(SealAssets.GetMaterial(SealAssets.MatEye), eye.sharedMaterial);
            Cfg.StartingMadness.Value = 80f;
            EvilSealAI mad = Spawn(-30f, 0f);
            Color yellow = Bone(mad, "EyeR").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_BaseColor");
            // A seal that starts in stage 4 has yellowish eyes: red above 0.9, green above 0.7 and
            // blue below 0.2.
            Assert.True(yellow.r > 0.9f && yellow.g > 0.7f && yellow.b < 0.2f);
        }

        [Fact]
        public void The_hover_tips_warn_and_offer_begging_from_stage_4()
        {
            Cfg.StartingMadness.Value = 74.9f;
            EvilSealAI seal = Spawn(30f, 0f);
            // At 74.9 the seal is still below stage 4, so it shows the normal tips.
            Assert.Equal(("Pet the seal : [LMB]", "Talk to the MF : [LMB]"), (seal.petTrigger.hoverTip, seal.talkTrigger.hoverTip));
            Assert.True(RunUntil(() => seal.Stage == 4, 5f));
            // The tips update a frame after the stage changes, so one more frame runs before they
            // are checked.
            Game.Run(Game.FrameTime);
            Assert.Equal(("DO NOT pet the seal : [LMB]", "Beg for mercy : [LMB]"), (seal.petTrigger.hoverTip, seal.talkTrigger.hoverTip));
        }
    }
}
