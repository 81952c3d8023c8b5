/*
 * Mirrors one game inventory grid as a row-major list of square slot views. Refresh reads the
 * inventory through the supplied delegate on every call, rebuilds the slot objects only when
 * width, height or slot size has changed, and then gives each cell its item along with drag and
 * ammo flags. Hit and SlotAt turn the pointer or coordinates back into a slot using the same
 * GridLayout measurements. They only return slots once a Refresh has built them.
 */
using System;
using System.Collections.Generic;
using RuneChartUI.Core;
using RuneChartUI.Ui;
using UnityEngine;

namespace RuneChartUI.InventoryUi
{
    /// <summary>
    /// Draws one Valheim grid as square slots and tracks the inventory behind it.
    /// It can belong to the player, a chest, a cart or anything else with a grid.
    /// </summary>
    internal sealed class GridView
    {
        public const float Gap = 6f;

        /// <summary>
        /// Called on every access to Grid, so the view follows whatever grid the delegate returns
        /// now rather than one captured at construction.
        /// </summary>
        private readonly Func<InventoryGrid> _grid;
        /// <summary>
        /// Row-major: slot (x, y) sits at index y * _width + x, so in an 8-wide grid (3, 2) is
        /// index 19.
        /// </summary>
        private readonly List<SlotView> _slots = new List<SlotView>();
        private int _width;
        private int _height;
        private float _size;

        public GridView(Transform parent, Func<InventoryGrid> grid)
        {
            _grid = grid;
            Root = Widgets.Holder(parent, "Grid");
        }

        public RectTransform Root { get; }
        public InventoryGrid Grid => _grid();
        public int Width => _width;
        public int Height => _height;
        public float SlotSize => _size;
        public (float w, float h) Size => GridLayout.GridSize(_width, _height, _size, Gap);

        public int Rows() => Grid?.GetInventory()?.GetHeight() ?? 0;
        public int Columns() => Grid?.GetInventory()?.GetWidth() ?? 0;

        /// <summary>
        /// Creates or updates the slots, then gives every slot its item and marks
        /// the one picked up and the ammunition in use. Packing is left to Valheim.
        /// </summary>
        public void Refresh(float slotSize, ItemDrop.ItemData dragged, ItemDrop.ItemData ammo = null)
        {
            Inventory inv = Grid?.GetInventory();
            int w = inv?.GetWidth() ?? 0;
            int h = inv?.GetHeight() ?? 0;
            // Approximately stops float noise in the fitted size from rebuilding every frame. A
            // null inventory gives 0 by 0, which rebuilds to an empty grid.
            if (w != _width || h != _height || !Mathf.Approximately(slotSize, _size))
                Rebuild(w, h, slotSize);

            if (inv == null) return;
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    ItemDrop.ItemData item = inv.GetItemAt(x, y);
                    // Reference equality, so only the exact dragged or ammo instance is marked,
                    // not other stacks of the same item.
                    _slots[y * _width + x].Show(item, dragged != null && item == dragged,
                        ammo != null && item == ammo);
                }
            }
        }

        /// <summary>Slot coordinates under the pointer, if the grid is active and hit.</summary>
        public (int x, int y)? Hit()
        {
            if (_width == 0 || !Root.gameObject.activeInHierarchy) return null;
            Vector2 l = Pointer.Local(Root);
            // Local y grows upward while rows count down from the top-left corner, hence the
            // negation.
            return GridLayout.Hit(l.x, -l.y, _width, _height, _size, Gap);
        }

        /// <summary>
        /// Out-of-range coordinates give null instead of indexing past the list.
        /// </summary>
        public SlotView SlotAt(int x, int y) =>
            x < 0 || y < 0 || x >= _width || y >= _height ? null : _slots[y * _width + x];

        private void Rebuild(int width, int height, float size)
        {
            // Old slot objects and the list are cleared together so _slots stays in step with the
            // children of Root.
            Widgets.Clear(Root);
            _slots.Clear();
            _width = width;
            _height = height;
            _size = size;
            (float w, float h) = GridLayout.GridSize(width, height, size, Gap);
            Root.sizeDelta = new Vector2(w, h);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var slot = new SlotView(Root, size);
                    (float sx, float sy, _, _) = GridLayout.SlotRect(x, y, size, Gap);
                    // Offsets are measured downward from the top-left anchor, so y goes in
                    // negated.
                    Widgets.Place(slot.Root, new Vector2(sx, -sy), new Vector2(size, size), Anchor.TopLeft);
                    _slots.Add(slot);
                }
            }
        }
    }
}
