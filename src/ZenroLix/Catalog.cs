using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI.Shop;
using UnityEngine;

namespace ZenroLix
{
    internal enum PlaceKind { Ground }

    // A placeable item: what the shops sell and what a left click puts down.
    internal sealed class ItemSpec
    {
        public string Id, Name, Description;
        public PlaceKind Kind;
        public float Price, RotateStep;
        public int StackLimit;
        public Color IconColor;
        public Func<GameObject> BuildModel, IconModel;
    }

    // The items a mod adds, made into game items and listed at its shops on entering a save.
    internal static class Catalog
    {
        public static readonly List<ItemSpec> Items = new List<ItemSpec>();

        public static void Add(ItemSpec spec) => Items.Add(spec);

        public static ItemSpec Get(string id) => Items.Find(s => s.Id == id);

        // Each item is made once a game; a shop that lists it already gets no second listing.
        public static void Register(string[] shops)
        {
            var sellers = UnityEngine.Object.FindObjectsOfType<ShopInterface>().Where(shop => shops.Contains(shop.ShopName)).ToArray();
            foreach (var spec in Items)
            {
                var def = Registry.GetItem(spec.Id);
                if (def == null)
                {
                    def = new ItemDefinition { ID = spec.Id, Name = spec.Name, Description = spec.Description, StackLimit = spec.StackLimit, Icon = Icon(spec) };
                    Registry.AddToRegistry(def);
                }
                foreach (var shop in sellers)
                    if (!shop.Listings.Exists(l => l.Item.ID == spec.Id))
                        shop.Listings.Add(new ShopListing { Item = def, Price = spec.Price * Kit.PriceMultiplier() });
            }
        }

        // The model, far below the world, seen from the front by an orthographic camera on the
        // item's icon colour.
        private static Sprite Icon(ItemSpec spec)
        {
            const int size = 256;
            var model = (spec.IconModel ?? spec.BuildModel)();
            model.transform.position = new Vector3(0f, -1000f, 0f);
            var rig = new GameObject("ZL_IconCamera");
            rig.transform.position = model.transform.position + new Vector3(0f, 0.8f, -5f);
            var cam = rig.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = spec.IconColor;
            cam.orthographic = true;
            cam.orthographicSize = 1.3f;
            var rt = new RenderTexture(size, size, 24);
            cam.targetTexture = rt;
            cam.Render();
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            tex.Apply();
            RenderTexture.active = null;
            cam.targetTexture = null;
            UnityEngine.Object.Destroy(rt);
            UnityEngine.Object.Destroy(rig);
            UnityEngine.Object.Destroy(model);
            var sprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            sprite.name = spec.Id;
            return sprite;
        }
    }
}
