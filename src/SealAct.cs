namespace EvilSealMF
{
    // What the seal is doing. SetActClientRpc sends it as a byte, so there must stay at most 256.
    public enum SealAct
    {
        Roam,
        Follow,
        FakeCharge,
        FakeSqueak,
        PrankChase,
        Chase,
        GoToCorpse,
        Sniff,
        Taste,
        Celebrate,
        StarePlayer,
        StareWall,
        HeadTilt,
        Twitch,
        Spin,
        Talk,
        Meltdown,
        Breakdown,
        Pancake,
        Scream,
        Transform,
        PetHappy,
        PetExcited,
        PetFreeze,
        Dead
    }
}
