/*
 * Keeps the spin-wheel state as one shared instance: the table of wheel slices parsed from server
 * JSON, the id and slice of the next spin, and whether that slice is already known.
 * ParseSpinnerSlices rebuilds SliceIds and SpinnerSlices. ParsePrepareSpinReturn and
 * ParseSpinReturn set NextSpinID and NextSpinSliceID; when the slice id is not in the table they
 * reload it from the same response and clear SpinPrepared. ParseSpinReturn also overwrites the
 * player's taps, coins and spins with the server's remaining totals and picks a win sound.
 * GetNextSpinnerSlice indexes the table by NextSpinSliceID, so it needs a parse that found that id
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ThreadNinja;
using UnityEngine;

namespace Assets.Code.Managers
{
    class SpinWheelManager
    {
        /// <summary>
        /// Private, so _instance is the only object; it creates the empty slice collections that
        /// the parse methods clear and refill.
        /// </summary>
        private SpinWheelManager()
        {
            SpinnerSlices = new Dictionary<int, SpinnerSlice>();
            SliceIds = new List<int>();
        }

        /// <summary>
        /// Built once during type initialization; Instance hands out this same object every time.
        /// </summary>
        private static readonly SpinWheelManager _instance = new SpinWheelManager();
        public static SpinWheelManager Instance
        {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// True when the last parsed next-spin slice id was already in SpinnerSlices; false right
        /// after the table had to be reloaded.
        /// </summary>
        public bool SpinPrepared;

        public Dictionary<int, SpinnerSlice> SpinnerSlices;
        public List<int> SliceIds;
        /// <summary>
        /// NextSpinSliceID is the key GetNextSpinnerSlice looks up in SpinnerSlices; NextSpinID is
        /// the server's id for that spin.
        /// </summary>
        public int NextSpinSliceID, NextSpinID;

        public bool IsSpinning, IsDraggingWheel, HasStartedDragging;

        public float AngularVelocity;

        #region Spin and Drag

        /// <summary>
        /// Parses all of the spinner slices into data class
        /// </summary>
        /// <param name="jsonData">The json data of all spinner slice data.</param>
        public void ParseSpinnerSlices(SimpleJSON.JSONArray jsonData)
        {
            // Clearing both collections first makes each call replace the whole table instead of
            // merging into it.
            SliceIds.Clear();
            SpinnerSlices.Clear();
            for (var i = 0; i < jsonData.Count; i++)
            {
                var arrResult = jsonData[i];
                var sliceId = arrResult["Id"].AsInt;
                // With a duplicate Id the first entry wins in both collections, but the later
                // entry still uses up an index i, so later rotations keep following array
                // position.
                if (!SliceIds.Contains(sliceId))
                {
                    SliceIds.Add(sliceId);
                }
                if (!SpinnerSlices.ContainsKey(sliceId)) {
                    // Missing Taps, Coins or Spins become 0 and a missing BigWin becomes false.
                    // RotationLocation is a fraction of a full turn at 22.5 degrees per array
                    // index: index 0 gives 0, index 4 gives 90/360 = 0.25, and index 15 gives
                    // 337.5/360 = 0.9375.
                    SpinnerSlices.Add(sliceId, new SpinnerSlice(sliceId, (arrResult["Taps"] == null ? 0 : arrResult["Taps"].AsInt),
                        (arrResult["Coins"] == null ? 0 : arrResult["Coins"].AsInt), (arrResult["Spins"] == null ? 0 : arrResult["Spins"].AsInt), (arrResult["BigWin"] == null ? false : arrResult["BigWin"].AsBool),
                        22.5f * i / 360));
                }
            }
        }

        /// <summary>
        /// Parses the spin return from the server and save into player data.
        /// </summary>
        /// <param name="data">The data response from the spin website.</param>
        /// <param name="tapsRewarded">The taps rewarded.</param>
        /// <param name="coinsRewarded">The coins rewarded.</param>
        /// <param name="spinsRewarded">The spins rewarded.</param>
        /// <returns>Whether the next spin is prepared.</returns>
        public bool ParseSpinReturn(string data, out int tapsRewarded, out int coinsRewarded, out int spinsRewarded)
        {
            // Null data leaves every field and the player untouched and falls through to zero
            // rewards and a true result.
            if (data != null)
            {
                var jData = SimpleJSON.JSONNode.Parse(data);
                // Unparseable text or a response without a Success key also returns zero rewards
                // and true, without touching NextSpin ids, SpinPrepared or the player.
                if (jData == null || jData["Success"] == null) {
                    tapsRewarded = 0;
                    coinsRewarded = 0;
                    spinsRewarded = 0;
                    return true;
                }
                if (jData["Success"].AsBool) {
                    // Process the rest of the data about the spin
                    tapsRewarded = jData["TapsAwarded"].AsInt;
                    coinsRewarded = jData["CoinsAwarded"].AsInt;
                    spinsRewarded = jData["SpinsAwarded"].AsInt;

                    // The player's totals are replaced with the server's values rather than
                    // increased by the awarded amounts.
                    Player.Instance.Taps = jData["TapsRemaining"].AsInt;
                    Player.Instance.Coins = jData["CoinsRemaining"].AsInt;
                    Player.Instance.Spins = jData["SpinsRemaining"].AsInt;

                    // Do winning sound.
                    if (SoundManager.Instance != null) {
                        // The first matching branch wins, so taps 10 with coins 500 plays
                        // WinSmall, and taps 30 with coins 0 plays WinMed. Spins of 5 or more
                        // alone, or taps of 50 or more with coins of 1000 or more, play no sound.
                        if ((tapsRewarded < 25 && tapsRewarded > 0) || (coinsRewarded < 25 && coinsRewarded > 0) || (spinsRewarded > 0 && spinsRewarded < 5)) {
                            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.WinSmall, 0, 1f, false);
                        }
                        else if ((tapsRewarded >= 25 && tapsRewarded < 50) || (coinsRewarded >= 25 && coinsRewarded < 1000)) {
                            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.WinMed, 0, 1f, false);
                        }
                    }

                    // NextSpin is a nested object; the prepare-spin response carries the same two
                    // ids at its root instead.
                    var nextSpin = jData["NextSpin"];
                    NextSpinID = nextSpin["SpinId"].AsInt;
                    NextSpinSliceID = nextSpin["SliceId"].AsInt;

                    // After a reload SpinPrepared stays false, even if the new table now holds the
                    // id.
                    if (!SpinnerSlices.ContainsKey(NextSpinSliceID))
                    {
                        ParseSpinnerSlices(jData["SpinnerSlices"].AsArray);
                        SpinPrepared = false;
                    }
                    else
                    {
                        SpinPrepared = true;
                    }
                }
                else
                {
                    // The failure branch shows the error modal, then applies the same rewards,
                    // totals and next-spin handling as success, but without a win sound.
                    ModalManager.Instance.InstanceModal(ModalTypes.ErrorOneLine, "There was a problem with the spin. Please spin again.", "Subtitle");
                    tapsRewarded = jData["TapsAwarded"].AsInt;
                    coinsRewarded = jData["CoinsAwarded"].AsInt;
                    spinsRewarded = jData["SpinsAwarded"].AsInt;

                    Player.Instance.Taps = jData["TapsRemaining"].AsInt;
                    Player.Instance.Coins = jData["CoinsRemaining"].AsInt;
                    Player.Instance.Spins = jData["SpinsRemaining"].AsInt;

                    var nextSpin = jData["NextSpin"];
                    NextSpinID = nextSpin["SpinId"].AsInt;
                    NextSpinSliceID = nextSpin["SliceId"].AsInt;

                    if (!SpinnerSlices.ContainsKey(NextSpinSliceID)) {
                        ParseSpinnerSlices(jData["SpinnerSlices"].AsArray);
                        SpinPrepared = false;
                    }
                    else
                    {
                        SpinPrepared = true;
                    }
                }
                // Both Success branches return the SpinPrepared value just set.
                return SpinPrepared;
            }
            tapsRewarded = 0;
            coinsRewarded = 0;
            spinsRewarded = 0;
            return true;
        }

        /// <summary>
        /// Parses the prepare spin return from the server and save into player data.
        /// </summary>
        /// <param name="data">The data response from the prepare spin.</param>
        public void ParsePrepareSpinReturn(string data)
        {
            // If parsing yields null, a connection-error modal is raised with a PrepareSpin
            // request and this method as its callback. A false Success changes nothing.
            var jData = SimpleJSON.JSONNode.Parse(data);
            if (jData == null) {
                ModalManager.Instance.SpawnConnectionError(APIManager.Instance.GetRequestByUrl(APIManager.URLs.PrepareSpin, null), ParsePrepareSpinReturn);
                return;
            }
            if (jData["Success"].AsBool) {

                NextSpinID = jData["SpinId"].AsInt;
                NextSpinSliceID = jData["SliceId"].AsInt;

                if (!SpinnerSlices.ContainsKey(NextSpinSliceID)) {
                    ParseSpinnerSlices(jData["SpinnerSlices"].AsArray);
                    SpinPrepared = false;
                    return;
                }
                SpinPrepared = true;
            }

        }

        /// <summary>
        /// Gets the next spinner slice.
        /// </summary>
        /// <returns>The next spinner slice data from NextSliceId.</returns>
        public SpinnerSlice GetNextSpinnerSlice()
        {
            // Throws KeyNotFoundException when NextSpinSliceID is not in the table.
            return SpinnerSlices[NextSpinSliceID];
        }

        /// <summary>
        /// Handles the end of a minigame.
        /// </summary>
        /// <param name="won">if set to <c>true</c> [won].</param>
        /// <param name="spins">if set to <c>true</c> [spins].</param>
        public void MinigameEnded(bool won, bool spins)
        {
            if (won)
            {
                // Only a win starts the flash; spins chooses the spin counter over the coin
                // counter.
                Main.Instance.StartCoroutineAsync(PlayWonFlash(spins));
            }
        }

        public void BoughtSpins() {
            // The 2 is the delay argument that SoundObj.Setup passes on to AudioSource.Play.
            SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 2);
        }

        /// <summary>
        /// Plays the won flash.
        /// </summary>
        /// <param name="spins">if set to <c>true</c> [spins].</param>
        /// <returns></returns>
        public IEnumerator PlayWonFlash(bool spins)
        {
            // StartCoroutineAsync begins this coroutine off the main thread, so the half-second
            // Sleep does not block rendering. JumpToUnity then returns to the main thread before
            // any Unity objects are touched.
            Thread.Sleep(500);
            yield return Ninja.JumpToUnity;
            if (spins)
            {
                SpinCenter.Instance.Spins.GetComponent<Counter>().StartSingleFade();
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectSpin, 2);
            }
            else
            {
                SpinCenter.Instance.Coins.GetComponent<Counter>().StartSingleFade();
                SoundManager.Instance.PlaySound(SoundManager.SoundEffectsList.CollectCoin, 2);
            }
        }
        #endregion

        /// <summary>
        /// Slice values are fixed at construction; only RotationLocation has a public setter.
        /// </summary>
        public class SpinnerSlice
        {
            public SpinnerSlice(int id, int taps, int coins, int spins, bool bigWin, float rotationLocation)
            {
                ID = id;
                Taps = taps;
                Coins = coins;
                Spins = spins;
                BigWin = bigWin;
                RotationLocation = rotationLocation;
            }

            public int ID { get; private set; }

            public int Taps { get; private set; }

            public int Coins { get; private set; }

            public int Spins { get; private set; }

            public bool BigWin { get; private set; }

            public float RotationLocation { get; set; }
        }
    }
}
