/*
 * Hides instanced trees and their trunk objects inside circular clearings on the ground plane. Add
 * and Remove only edit the clearing set and mark it changed, and Update calls Apply once after any
 * change. Apply first runs Find to back up any new tree position textures. It then rebuilds every
 * known texture from its backup, so trees from a removed clearing come back, and it re-enables and
 * re-picks the trunks. Reset writes the backups back and forgets all state.
 */
namespace ElleFen
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    /// Keeps the trees off cleared circles of land. Tree foliage is instanced from float position
    /// textures (four floats per instance: x, y, z and a fourth component). Whenever the clearings
    /// change, every tree instance inside a clearing gets its fourth component set to zero, and the
    /// matching tree trunks are switched off. The original texture data is backed up so Reset can
    /// restore it.
    internal static class TreeCut
    {
        /// <summary>
        /// Keyed by caller-chosen string, so adding with an existing key moves or resizes that
        /// clearing instead of adding a second one.
        /// </summary>
        private static readonly Dictionary<string, (Vector3 Centre, float Radius)> Clearings =
            new Dictionary<string, (Vector3, float)>();
        /// <summary>
        /// Keyed by texture instance ID. Visible is how many leading instances Apply scans.
        /// </summary>
        private static readonly Dictionary<int, (Texture2D Tex, byte[] Backup, int Visible)> Textures =
            new Dictionary<int, (Texture2D, byte[], int)>();
        /// <summary>
        /// Trunk objects this class switched off, kept so the next Apply or Reset can switch them
        /// back on.
        /// </summary>
        private static readonly List<GameObject> Trunks = new List<GameObject>();
        private static bool _dirty;

        public static void Add(string key, Vector3 centre, float radius)
        {
            if (key == null) return;
            Clearings[key] = (centre, radius);
            _dirty = true;
        }

        public static void Remove(string key)
        {
            if (key != null && Clearings.Remove(key)) _dirty = true;
        }

        /// Cheap when nothing has changed.
        public static void Update()
        {
            if (!_dirty) return;
            // Cleared before Apply, so an Apply that throws is not retried until the clearings
            // change again.
            _dirty = false;
            Apply();
        }

        private static bool Cleared(float x, float z, float pad)
        {
            foreach (var k in Clearings.Values)
            {
                // Only x and z count, so height is ignored. With radius 5 and pad 2.5, r is 7.5
                // (r² 56.25), and a point 6 and 4 away (52) is inside.
                float dx = x - k.Centre.x, dz = z - k.Centre.z, r = k.Radius + pad;
                // Strict less-than, so a point exactly on the padded edge stays.
                if (dx * dx + dz * dz < r * r) return true;
            }
            return false;
        }

        private static void Apply()
        {
            int nTrees = 0, nTrunks = 0;
            try
            {
                Find();
                foreach (var kv in Textures)
                {
                    var (tex, backup, visible) = kv.Value;
                    if (tex == null) continue;
                    // Always starts from the backup, not the live texture, so each pass reflects
                    // only the current clearings.
                    var f = new float[backup.Length / 4];
                    Buffer.BlockCopy(backup, 0, f, 0, backup.Length);
                    for (int i = 0; i < visible; i++)
                    {
                        int o = i * 4;
                        // Instances whose fourth component is already zero or below are skipped,
                        // and are not counted.
                        if (f[o + 3] <= 0f) continue;
                        if (!Cleared(f[o], f[o + 2], 2.5f)) continue;
                        f[o + 3] = 0f;
                        nTrees++;
                    }
                    var buf = new byte[backup.Length];
                    Buffer.BlockCopy(f, 0, buf, 0, buf.Length);
                    tex.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(buf));
                    tex.Apply(false, false);
                }
                // Every trunk hidden last pass is restored before re-checking, so trunks outside
                // all clearings reappear.
                foreach (var t in Trunks) if (t != null) t.SetActive(true);
                Trunks.Clear();
                if (Clearings.Count > 0)
                {
                    var rustles = UnityEngine.Object.FindObjectsOfType<Il2CppScheduleOne.Map.FoliageRustleSound>();
                    foreach (var r in rustles)
                    {
                        if (r == null || !r.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                        var p = r.transform.position;
                        if (!Cleared(p.x, p.z, 2.5f)) continue;
                        r.gameObject.SetActive(false);
                        Trunks.Add(r.gameObject);
                        nTrunks++;
                    }
                }
            }
            catch (Exception e) { FortifyApi.Log("Trees: couldn't clear the lot (" + e.Message + ")."); return; }
            if (Clearings.Count > 0) FortifyApi.Log($"Trees: {nTrees} tree(s) cleared off the lot ({nTrunks} trunk(s)).");
        }

        /// The tree instancers only, not the rocks and decor. Each new position texture is backed
        /// up byte by byte before it is ever changed.
        private static void Find()
        {
            var instancers = new List<Il2CppScheduleOne.Instancing.InstanceObjectData>();
            try
            {
                var mgr = UnityEngine.Object.FindObjectOfType<Il2CppScheduleOne.Instancing.InstancingManager>();
                var backed = mgr != null ? mgr.BackedInstanceObjects : null;
                for (int i = 0; backed != null && i < backed.Count; i++) if (backed[i] != null) instancers.Add(backed[i]);
            }
            catch { }
            foreach (var d in instancers)
            {
                try
                {
                    // A null Id is treated as empty and skipped.
                    if ((d.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    var tex = d.PositionData;
                    if (tex == null || !tex.isReadable || tex.format != TextureFormat.RGBAFloat) continue;
                    int id = tex.GetInstanceID();
                    // A texture is backed up only the first time it is seen, so later passes never
                    // overwrite the backup with edited data.
                    if (Textures.ContainsKey(id)) continue;
                    var raw = tex.GetRawTextureData();
                    var backup = new byte[raw.Length];
                    for (int i = 0; i < backup.Length; i++) backup[i] = raw[i];
                    // RGBAFloat holds 16 bytes per instance, so this caps the count at what the
                    // texture actually holds.
                    int vis = Math.Min(d.InstanceCount, backup.Length / 16);
                    Textures[id] = (tex, backup, vis);
                }
                catch { }
            }
        }

        public static void Reset()
        {
            try
            {
                foreach (var kv in Textures)
                {
                    var (tex, backup, _) = kv.Value;
                    if (tex == null) continue;
                    tex.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(backup));
                    tex.Apply(false, false);
                }
            }
            catch { }
            foreach (var t in Trunks) if (t != null) t.SetActive(true);
            // With Textures emptied, the next Apply's Find takes fresh backups of whatever the
            // textures then hold.
            Trunks.Clear(); Textures.Clear(); Clearings.Clear();
            _dirty = false;
        }
    }
}
