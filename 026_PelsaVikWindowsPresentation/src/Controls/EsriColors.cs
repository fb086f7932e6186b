/*
 * Supplies a fixed palette of 120 opaque WPF colors, each wrapped in a NamedColor made from a
 * display name, an RGB value and a number. Each color is a static property whose getter builds a
 * new NamedColor on every read, and All calls those getters into a new list whose order matches
 * the numbers they pass. The display name comes from the property's own identifier through nameof,
 * with underscores turned into spaces, so renaming a property changes its text. Nothing is cached
 * or shared between reads; a new color needs both its own property and an entry in All with the
 * next number.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Esri Default Color Palette. https://developers.arcgis.com/android/latest/guide/colors-esri-360.htm
    /// </summary>
    internal static class EsriColors
    {
        /// <summary>
        /// Each read builds a new List and calls all 120 getters, so the caller gets fresh
        /// NamedColor objects every time, and changing one returned list never affects the next.
        /// Positions in this list equal the last constructor argument of each entry, from 0 for
        /// Arctic White and 12 for Gray 10 to 119 for Cabernet, with no gaps or repeats. Reordering
        /// this list breaks that match. A property missing from the list can still be read by name
        /// but never appears when the palette is enumerated. The declared type is IEnumerable, so
        /// callers see no List members without a cast.
        /// </summary>
        public static IEnumerable<NamedColor> All => new List<NamedColor>() { Arctic_White, Rose_Quartz, Sahara_Sand, Topaz_Sand, Yucca_Yellow, Olivine_Yellow, Tzavorite_Green, Indicolite_Green, Sodalite_Blue, Sugilite_Sky, Lepidolite_Lilac, Rhodolite_Rose, Gray_10, Medium_Coral_Light, Cantaloupe, Mango, Autunite_Yellow, Lemongrass, Light_Apple, Beryl_Green, Apatite_Blue, Yogo_Blue, Heliotrope, Fuchsia_Pink, Gray_20, Mars_Red, Fire_Red, Electron_Gold, Solar_Yellow, Peridot_Green, Medium_Apple, Tourmaline_Green, Big_Sky_Blue, Cretan_Blue, Amethyst, Ginger_Pink, Gray_30, Poinsettia_Red, Flame_Red, Seville_Orange, Citron_Yellow, Macaw_Green, Quetzel_Green, Chrysoprase, Moorea_Blue, Lapis_Lazuli, Anemone_Violet, Peony_Pink, Gray_40, Tuscan_Red, Cherry_Cola, Raw_Umber, Olivenite_Green, Tarragon_Green, Leaf_Green, Malachite_Green, Delft_Blue, Ultra_Blue, Dark_Amethyst, Cattleya_Orchid, Gray_50, Dark_Umber, Cherrywood_Brown, Burnt_Umber, Dark_Olivenite, Spruce_Green, Fir_Green, Peacock_Green, Steel_Blue, Dark_Navy, Ultramarine, Purple_Heart, Gray_60, Rose_Dust, Soapstone_Dust, Tecate_Dust, Lime_Dust, Apple_Dust, Sage_Dust, Turquoise_Dust, Blue_Gray_Dust, Violet_Dust, Lilac_Dust, Tudor_Rose_Dust, Gray_70, Medium_Coral, Orange_Dust, Medium_Sand, Medium_Yellow, Medium_Lime, Medium_Key_Lime, Light_Vert, Oxide_Blue, Medium_Azul, Medium_Lilac, Medium_Fuchsia, Gray_80, Tulip_Pink, Nubuck_Tan, Light_Sienna, Light_Olivenite, Medium_Olivenite, Fern_Green, Jadeite, Atlantic_Blue, Pacific_Blue, Aster_Purple, Protea_Pink, Black, Cordovan_Brown, Cocoa_Brown, Leather_Brown, Lichen_Green, Moss_Green, Lotus_Pond_Green, Deep_Forest, Larkspur_Blue, Glacier_Blue, Blackberry, Cabernet };
        /// <summary>
        /// Every getter uses the same pattern. nameof gives the identifier as a compile-time
        /// string, Replace turns each underscore into a space, and Color.FromRgb sets alpha to 255.
        /// Here "Arctic_White" becomes "Arctic White" with RGB 255, 255, 255 and number 0. Each
        /// read calls new, so two reads of one property give two separate instances; whether they
        /// compare equal depends on NamedColor.
        /// </summary>
        public static NamedColor Arctic_White { get { return new NamedColor(nameof(Arctic_White).Replace('_', ' '), Color.FromRgb(255, 255, 255), 0); } }
        /// <summary>
        /// Numbers 1 to 11 form the lightest hued row. Each entry has one channel at 255 and its
        /// lowest channel at 190 (175 for Topaz Sand), and the row cycles from red through yellow,
        /// green and blue back to magenta. For example, Rose Quartz is 255, 190, 190 and Sodalite
        /// Blue is 190, 232, 255.
        /// </summary>
        public static NamedColor Rose_Quartz { get { return new NamedColor(nameof(Rose_Quartz).Replace('_', ' '), Color.FromRgb(255, 190, 190), 1); } }
        public static NamedColor Sahara_Sand { get { return new NamedColor(nameof(Sahara_Sand).Replace('_', ' '), Color.FromRgb(255, 235, 190), 2); } }
        public static NamedColor Topaz_Sand { get { return new NamedColor(nameof(Topaz_Sand).Replace('_', ' '), Color.FromRgb(255, 235, 175), 3); } }
        public static NamedColor Yucca_Yellow { get { return new NamedColor(nameof(Yucca_Yellow).Replace('_', ' '), Color.FromRgb(255, 255, 190), 4); } }
        public static NamedColor Olivine_Yellow { get { return new NamedColor(nameof(Olivine_Yellow).Replace('_', ' '), Color.FromRgb(233, 255, 190), 5); } }
        public static NamedColor Tzavorite_Green { get { return new NamedColor(nameof(Tzavorite_Green).Replace('_', ' '), Color.FromRgb(211, 255, 190), 6); } }
        public static NamedColor Indicolite_Green { get { return new NamedColor(nameof(Indicolite_Green).Replace('_', ' '), Color.FromRgb(190, 255, 232), 7); } }
        public static NamedColor Sodalite_Blue { get { return new NamedColor(nameof(Sodalite_Blue).Replace('_', ' '), Color.FromRgb(190, 232, 255), 8); } }
        public static NamedColor Sugilite_Sky { get { return new NamedColor(nameof(Sugilite_Sky).Replace('_', ' '), Color.FromRgb(190, 210, 255), 9); } }
        public static NamedColor Lepidolite_Lilac { get { return new NamedColor(nameof(Lepidolite_Lilac).Replace('_', ' '), Color.FromRgb(232, 190, 255), 10); } }
        public static NamedColor Rhodolite_Rose { get { return new NamedColor(nameof(Rhodolite_Rose).Replace('_', ' '), Color.FromRgb(255, 190, 232), 11); } }
        /// <summary>
        /// A neutral sits at each multiple of 12 and is followed by eleven hued entries: Arctic
        /// White at 0, Gray 10 at 12, Gray 20 at 24, and so on through Gray 80 at 96 and Black at
        /// 108. The gray channels fall as the suffix rises, for example 225 here, 204 for Gray 20
        /// and 52 for Gray 80.
        /// </summary>
        public static NamedColor Gray_10 { get { return new NamedColor(nameof(Gray_10).Replace('_', ' '), Color.FromRgb(225, 225, 225), 12); } }
        /// <summary>
        /// Medium Coral Light (number 13) and Medium Coral (number 85) are separate entries. Their
        /// RGB values are 255, 127, 127 and 245, 122, 122, and their display names differ only by a
        /// trailing word, so a prefix match on "Medium Coral" finds both.
        /// </summary>
        public static NamedColor Medium_Coral_Light { get { return new NamedColor(nameof(Medium_Coral_Light).Replace('_', ' '), Color.FromRgb(255, 127, 127), 13); } }
        public static NamedColor Cantaloupe { get { return new NamedColor(nameof(Cantaloupe).Replace('_', ' '), Color.FromRgb(255, 167, 127), 14); } }
        public static NamedColor Mango { get { return new NamedColor(nameof(Mango).Replace('_', ' '), Color.FromRgb(255, 211, 127), 15); } }
        /// <summary>
        /// In the row numbered 13 to 23, the peak channel stays at 255. The lowest channel is 127
        /// for the first three entries and drops to 115 from Autunite Yellow onward. For example,
        /// Mango is 255, 211, 127, while Autunite Yellow is 255, 255, 115.
        /// </summary>
        public static NamedColor Autunite_Yellow { get { return new NamedColor(nameof(Autunite_Yellow).Replace('_', ' '), Color.FromRgb(255, 255, 115), 16); } }
        public static NamedColor Lemongrass { get { return new NamedColor(nameof(Lemongrass).Replace('_', ' '), Color.FromRgb(209, 255, 115), 17); } }
        public static NamedColor Light_Apple { get { return new NamedColor(nameof(Light_Apple).Replace('_', ' '), Color.FromRgb(163, 255, 115), 18); } }
        public static NamedColor Beryl_Green { get { return new NamedColor(nameof(Beryl_Green).Replace('_', ' '), Color.FromRgb(115, 255, 223), 19); } }
        public static NamedColor Apatite_Blue { get { return new NamedColor(nameof(Apatite_Blue).Replace('_', ' '), Color.FromRgb(115, 223, 255), 20); } }
        public static NamedColor Yogo_Blue { get { return new NamedColor(nameof(Yogo_Blue).Replace('_', ' '), Color.FromRgb(115, 178, 255), 21); } }
        public static NamedColor Heliotrope { get { return new NamedColor(nameof(Heliotrope).Replace('_', ' '), Color.FromRgb(223, 115, 255), 22); } }
        public static NamedColor Fuchsia_Pink { get { return new NamedColor(nameof(Fuchsia_Pink).Replace('_', ' '), Color.FromRgb(255, 115, 223), 23); } }
        public static NamedColor Gray_20 { get { return new NamedColor(nameof(Gray_20).Replace('_', ' '), Color.FromRgb(204, 204, 204), 24); } }
        /// <summary>
        /// Numbers 25 to 35 are the fully saturated row: each entry has one channel at 255, one at
        /// 0 and the third in between. Mars Red is 255, 0, 0, Fire Red 255, 85, 0 and Electron Gold
        /// 255, 170, 0, so the middle channel climbs in steps of 85 before green becomes the peak
        /// with Peridot Green at 170, 255, 0.
        /// </summary>
        public static NamedColor Mars_Red { get { return new NamedColor(nameof(Mars_Red).Replace('_', ' '), Color.FromRgb(255, 0, 0), 25); } }
        public static NamedColor Fire_Red { get { return new NamedColor(nameof(Fire_Red).Replace('_', ' '), Color.FromRgb(255, 85, 0), 26); } }
        public static NamedColor Electron_Gold { get { return new NamedColor(nameof(Electron_Gold).Replace('_', ' '), Color.FromRgb(255, 170, 0), 27); } }
        public static NamedColor Solar_Yellow { get { return new NamedColor(nameof(Solar_Yellow).Replace('_', ' '), Color.FromRgb(255, 255, 0), 28); } }
        public static NamedColor Peridot_Green { get { return new NamedColor(nameof(Peridot_Green).Replace('_', ' '), Color.FromRgb(170, 255, 0), 29); } }
        public static NamedColor Medium_Apple { get { return new NamedColor(nameof(Medium_Apple).Replace('_', ' '), Color.FromRgb(85, 255, 0), 30); } }
        public static NamedColor Tourmaline_Green { get { return new NamedColor(nameof(Tourmaline_Green).Replace('_', ' '), Color.FromRgb(0, 255, 197), 31); } }
        public static NamedColor Big_Sky_Blue { get { return new NamedColor(nameof(Big_Sky_Blue).Replace('_', ' '), Color.FromRgb(0, 197, 255), 32); } }
        public static NamedColor Cretan_Blue { get { return new NamedColor(nameof(Cretan_Blue).Replace('_', ' '), Color.FromRgb(0, 112, 255), 33); } }
        public static NamedColor Amethyst { get { return new NamedColor(nameof(Amethyst).Replace('_', ' '), Color.FromRgb(197, 0, 255), 34); } }
        public static NamedColor Ginger_Pink { get { return new NamedColor(nameof(Ginger_Pink).Replace('_', ' '), Color.FromRgb(255, 0, 197), 35); } }
        public static NamedColor Gray_30 { get { return new NamedColor(nameof(Gray_30).Replace('_', ' '), Color.FromRgb(178, 178, 178), 36); } }
        /// <summary>
        /// Numbers 37 to 47 repeat the saturated row's hue order with a peak of 230 instead of 255,
        /// keeping 0 as the floor. The channel ratios stay close: Flame Red is 230, 76, 0 against
        /// Fire Red's 255, 85, 0, about one third in both cases.
        /// </summary>
        public static NamedColor Poinsettia_Red { get { return new NamedColor(nameof(Poinsettia_Red).Replace('_', ' '), Color.FromRgb(230, 0, 0), 37); } }
        public static NamedColor Flame_Red { get { return new NamedColor(nameof(Flame_Red).Replace('_', ' '), Color.FromRgb(230, 76, 0), 38); } }
        public static NamedColor Seville_Orange { get { return new NamedColor(nameof(Seville_Orange).Replace('_', ' '), Color.FromRgb(230, 152, 0), 39); } }
        public static NamedColor Citron_Yellow { get { return new NamedColor(nameof(Citron_Yellow).Replace('_', ' '), Color.FromRgb(230, 230, 0), 40); } }
        public static NamedColor Macaw_Green { get { return new NamedColor(nameof(Macaw_Green).Replace('_', ' '), Color.FromRgb(152, 230, 0), 41); } }
        public static NamedColor Quetzel_Green { get { return new NamedColor(nameof(Quetzel_Green).Replace('_', ' '), Color.FromRgb(76, 230, 0), 42); } }
        public static NamedColor Chrysoprase { get { return new NamedColor(nameof(Chrysoprase).Replace('_', ' '), Color.FromRgb(0, 230, 169), 43); } }
        public static NamedColor Moorea_Blue { get { return new NamedColor(nameof(Moorea_Blue).Replace('_', ' '), Color.FromRgb(0, 169, 230), 44); } }
        public static NamedColor Lapis_Lazuli { get { return new NamedColor(nameof(Lapis_Lazuli).Replace('_', ' '), Color.FromRgb(0, 92, 230), 45); } }
        public static NamedColor Anemone_Violet { get { return new NamedColor(nameof(Anemone_Violet).Replace('_', ' '), Color.FromRgb(169, 0, 230), 46); } }
        public static NamedColor Peony_Pink { get { return new NamedColor(nameof(Peony_Pink).Replace('_', ' '), Color.FromRgb(230, 0, 169), 47); } }
        public static NamedColor Gray_40 { get { return new NamedColor(nameof(Gray_40).Replace('_', ' '), Color.FromRgb(156, 156, 156), 48); } }
        /// <summary>
        /// Numbers 49 to 59 follow the same hue order again with the peak at 168 and the floor at
        /// 0. For example, Tuscan Red is 168, 0, 0, Raw Umber 168, 112, 0 and Olivenite Green 168,
        /// 168, 0, where red and green are equal and the hue is yellow.
        /// </summary>
        public static NamedColor Tuscan_Red { get { return new NamedColor(nameof(Tuscan_Red).Replace('_', ' '), Color.FromRgb(168, 0, 0), 49); } }
        public static NamedColor Cherry_Cola { get { return new NamedColor(nameof(Cherry_Cola).Replace('_', ' '), Color.FromRgb(168, 56, 0), 50); } }
        public static NamedColor Raw_Umber { get { return new NamedColor(nameof(Raw_Umber).Replace('_', ' '), Color.FromRgb(168, 112, 0), 51); } }
        public static NamedColor Olivenite_Green { get { return new NamedColor(nameof(Olivenite_Green).Replace('_', ' '), Color.FromRgb(168, 168, 0), 52); } }
        public static NamedColor Tarragon_Green { get { return new NamedColor(nameof(Tarragon_Green).Replace('_', ' '), Color.FromRgb(112, 168, 0), 53); } }
        public static NamedColor Leaf_Green { get { return new NamedColor(nameof(Leaf_Green).Replace('_', ' '), Color.FromRgb(56, 168, 0), 54); } }
        public static NamedColor Malachite_Green { get { return new NamedColor(nameof(Malachite_Green).Replace('_', ' '), Color.FromRgb(0, 168, 132), 55); } }
        public static NamedColor Delft_Blue { get { return new NamedColor(nameof(Delft_Blue).Replace('_', ' '), Color.FromRgb(0, 132, 168), 56); } }
        public static NamedColor Ultra_Blue { get { return new NamedColor(nameof(Ultra_Blue).Replace('_', ' '), Color.FromRgb(0, 77, 168), 57); } }
        public static NamedColor Dark_Amethyst { get { return new NamedColor(nameof(Dark_Amethyst).Replace('_', ' '), Color.FromRgb(132, 0, 168), 58); } }
        public static NamedColor Cattleya_Orchid { get { return new NamedColor(nameof(Cattleya_Orchid).Replace('_', ' '), Color.FromRgb(168, 0, 132), 59); } }
        public static NamedColor Gray_50 { get { return new NamedColor(nameof(Gray_50).Replace('_', ' '), Color.FromRgb(130, 130, 130), 60); } }
        /// <summary>
        /// Numbers 61 to 71 are the darkest saturated row, with the peak at 115 and the floor at 0.
        /// Dark Umber is 115, 0, 0, Steel Blue 0, 76, 115 and Purple Heart 115, 0, 76, which closes
        /// the row just before Gray 60 at 72.
        /// </summary>
        public static NamedColor Dark_Umber { get { return new NamedColor(nameof(Dark_Umber).Replace('_', ' '), Color.FromRgb(115, 0, 0), 61); } }
        public static NamedColor Cherrywood_Brown { get { return new NamedColor(nameof(Cherrywood_Brown).Replace('_', ' '), Color.FromRgb(115, 38, 0), 62); } }
        public static NamedColor Burnt_Umber { get { return new NamedColor(nameof(Burnt_Umber).Replace('_', ' '), Color.FromRgb(115, 76, 0), 63); } }
        public static NamedColor Dark_Olivenite { get { return new NamedColor(nameof(Dark_Olivenite).Replace('_', ' '), Color.FromRgb(115, 115, 0), 64); } }
        public static NamedColor Spruce_Green { get { return new NamedColor(nameof(Spruce_Green).Replace('_', ' '), Color.FromRgb(76, 115, 0), 65); } }
        public static NamedColor Fir_Green { get { return new NamedColor(nameof(Fir_Green).Replace('_', ' '), Color.FromRgb(38, 115, 0), 66); } }
        public static NamedColor Peacock_Green { get { return new NamedColor(nameof(Peacock_Green).Replace('_', ' '), Color.FromRgb(0, 115, 76), 67); } }
        public static NamedColor Steel_Blue { get { return new NamedColor(nameof(Steel_Blue).Replace('_', ' '), Color.FromRgb(0, 76, 115), 68); } }
        public static NamedColor Dark_Navy { get { return new NamedColor(nameof(Dark_Navy).Replace('_', ' '), Color.FromRgb(0, 38, 115), 69); } }
        public static NamedColor Ultramarine { get { return new NamedColor(nameof(Ultramarine).Replace('_', ' '), Color.FromRgb(76, 0, 115), 70); } }
        public static NamedColor Purple_Heart { get { return new NamedColor(nameof(Purple_Heart).Replace('_', ' '), Color.FromRgb(115, 0, 76), 71); } }
        public static NamedColor Gray_60 { get { return new NamedColor(nameof(Gray_60).Replace('_', ' '), Color.FromRgb(104, 104, 104), 72); } }
        /// <summary>
        /// Numbers 73 to 83 are muted tints with a peak of 215 and a floor of 158. The exception is
        /// Tudor Rose Dust at 214, 157, 188. Lime Dust at 215, 215, 158 marks the turn from warm to
        /// green hues, as yellow entries do in the other rows.
        /// </summary>
        public static NamedColor Rose_Dust { get { return new NamedColor(nameof(Rose_Dust).Replace('_', ' '), Color.FromRgb(215, 158, 158), 73); } }
        public static NamedColor Soapstone_Dust { get { return new NamedColor(nameof(Soapstone_Dust).Replace('_', ' '), Color.FromRgb(215, 176, 158), 74); } }
        public static NamedColor Tecate_Dust { get { return new NamedColor(nameof(Tecate_Dust).Replace('_', ' '), Color.FromRgb(215, 194, 158), 75); } }
        public static NamedColor Lime_Dust { get { return new NamedColor(nameof(Lime_Dust).Replace('_', ' '), Color.FromRgb(215, 215, 158), 76); } }
        public static NamedColor Apple_Dust { get { return new NamedColor(nameof(Apple_Dust).Replace('_', ' '), Color.FromRgb(199, 215, 158), 77); } }
        public static NamedColor Sage_Dust { get { return new NamedColor(nameof(Sage_Dust).Replace('_', ' '), Color.FromRgb(180, 215, 158), 78); } }
        public static NamedColor Turquoise_Dust { get { return new NamedColor(nameof(Turquoise_Dust).Replace('_', ' '), Color.FromRgb(158, 215, 194), 79); } }
        public static NamedColor Blue_Gray_Dust { get { return new NamedColor(nameof(Blue_Gray_Dust).Replace('_', ' '), Color.FromRgb(158, 187, 215), 80); } }
        public static NamedColor Violet_Dust { get { return new NamedColor(nameof(Violet_Dust).Replace('_', ' '), Color.FromRgb(158, 170, 215), 81); } }
        public static NamedColor Lilac_Dust { get { return new NamedColor(nameof(Lilac_Dust).Replace('_', ' '), Color.FromRgb(194, 158, 215), 82); } }
        public static NamedColor Tudor_Rose_Dust { get { return new NamedColor(nameof(Tudor_Rose_Dust).Replace('_', ' '), Color.FromRgb(214, 157, 188), 83); } }
        public static NamedColor Gray_70 { get { return new NamedColor(nameof(Gray_70).Replace('_', ' '), Color.FromRgb(78, 78, 78), 84); } }
        /// <summary>
        /// Numbers 85 to 95 use a peak of 245 and a floor of 122. Replace changes every underscore,
        /// not just the first, so Medium_Key_Lime at 90 displays as "Medium Key Lime".
        /// </summary>
        public static NamedColor Medium_Coral { get { return new NamedColor(nameof(Medium_Coral).Replace('_', ' '), Color.FromRgb(245, 122, 122), 85); } }
        public static NamedColor Orange_Dust { get { return new NamedColor(nameof(Orange_Dust).Replace('_', ' '), Color.FromRgb(245, 162, 122), 86); } }
        public static NamedColor Medium_Sand { get { return new NamedColor(nameof(Medium_Sand).Replace('_', ' '), Color.FromRgb(245, 202, 122), 87); } }
        public static NamedColor Medium_Yellow { get { return new NamedColor(nameof(Medium_Yellow).Replace('_', ' '), Color.FromRgb(245, 245, 122), 88); } }
        public static NamedColor Medium_Lime { get { return new NamedColor(nameof(Medium_Lime).Replace('_', ' '), Color.FromRgb(205, 245, 122), 89); } }
        public static NamedColor Medium_Key_Lime { get { return new NamedColor(nameof(Medium_Key_Lime).Replace('_', ' '), Color.FromRgb(165, 245, 122), 90); } }
        public static NamedColor Light_Vert { get { return new NamedColor(nameof(Light_Vert).Replace('_', ' '), Color.FromRgb(122, 245, 202), 91); } }
        public static NamedColor Oxide_Blue { get { return new NamedColor(nameof(Oxide_Blue).Replace('_', ' '), Color.FromRgb(122, 182, 245), 92); } }
        public static NamedColor Medium_Azul { get { return new NamedColor(nameof(Medium_Azul).Replace('_', ' '), Color.FromRgb(122, 142, 245), 93); } }
        public static NamedColor Medium_Lilac { get { return new NamedColor(nameof(Medium_Lilac).Replace('_', ' '), Color.FromRgb(202, 122, 245), 94); } }
        public static NamedColor Medium_Fuchsia { get { return new NamedColor(nameof(Medium_Fuchsia).Replace('_', ' '), Color.FromRgb(245, 122, 182), 95); } }
        public static NamedColor Gray_80 { get { return new NamedColor(nameof(Gray_80).Replace('_', ' '), Color.FromRgb(52, 52, 52), 96); } }
        /// <summary>
        /// Numbers 97 to 107 use a peak of 205 and a floor of 102. For example, Tulip Pink is 205,
        /// 102, 102, Light Olivenite 205, 205, 102 and Protea Pink 205, 102, 153.
        /// </summary>
        public static NamedColor Tulip_Pink { get { return new NamedColor(nameof(Tulip_Pink).Replace('_', ' '), Color.FromRgb(205, 102, 102), 97); } }
        public static NamedColor Nubuck_Tan { get { return new NamedColor(nameof(Nubuck_Tan).Replace('_', ' '), Color.FromRgb(205, 137, 102), 98); } }
        public static NamedColor Light_Sienna { get { return new NamedColor(nameof(Light_Sienna).Replace('_', ' '), Color.FromRgb(205, 170, 102), 99); } }
        public static NamedColor Light_Olivenite { get { return new NamedColor(nameof(Light_Olivenite).Replace('_', ' '), Color.FromRgb(205, 205, 102), 100); } }
        public static NamedColor Medium_Olivenite { get { return new NamedColor(nameof(Medium_Olivenite).Replace('_', ' '), Color.FromRgb(171, 205, 102), 101); } }
        public static NamedColor Fern_Green { get { return new NamedColor(nameof(Fern_Green).Replace('_', ' '), Color.FromRgb(137, 205, 102), 102); } }
        public static NamedColor Jadeite { get { return new NamedColor(nameof(Jadeite).Replace('_', ' '), Color.FromRgb(102, 205, 171), 103); } }
        public static NamedColor Atlantic_Blue { get { return new NamedColor(nameof(Atlantic_Blue).Replace('_', ' '), Color.FromRgb(102, 153, 205), 104); } }
        public static NamedColor Pacific_Blue { get { return new NamedColor(nameof(Pacific_Blue).Replace('_', ' '), Color.FromRgb(102, 119, 205), 105); } }
        public static NamedColor Aster_Purple { get { return new NamedColor(nameof(Aster_Purple).Replace('_', ' '), Color.FromRgb(170, 102, 205), 106); } }
        public static NamedColor Protea_Pink { get { return new NamedColor(nameof(Protea_Pink).Replace('_', ' '), Color.FromRgb(205, 102, 153), 107); } }
        /// <summary>
        /// Black has no underscore, so Replace leaves "Black" unchanged. Its value 0, 0, 0 and
        /// number 108 make it the last neutral at a multiple of 12, ending the gray ramp that
        /// started with Arctic White at 255.
        /// </summary>
        public static NamedColor Black { get { return new NamedColor(nameof(Black).Replace('_', ' '), Color.FromRgb(0, 0, 0), 108); } }
        /// <summary>
        /// Numbers 109 to 119 form the final row, with a peak of 137 and a floor of 68. This row
        /// has only eleven entries, so no neutral follows it. Cordovan Brown is 137, 68, 68 and
        /// Lichen Green 137, 137, 68.
        /// </summary>
        public static NamedColor Cordovan_Brown { get { return new NamedColor(nameof(Cordovan_Brown).Replace('_', ' '), Color.FromRgb(137, 68, 68), 109); } }
        public static NamedColor Cocoa_Brown { get { return new NamedColor(nameof(Cocoa_Brown).Replace('_', ' '), Color.FromRgb(137, 90, 68), 110); } }
        public static NamedColor Leather_Brown { get { return new NamedColor(nameof(Leather_Brown).Replace('_', ' '), Color.FromRgb(137, 112, 68), 111); } }
        public static NamedColor Lichen_Green { get { return new NamedColor(nameof(Lichen_Green).Replace('_', ' '), Color.FromRgb(137, 137, 68), 112); } }
        public static NamedColor Moss_Green { get { return new NamedColor(nameof(Moss_Green).Replace('_', ' '), Color.FromRgb(114, 137, 68), 113); } }
        public static NamedColor Lotus_Pond_Green { get { return new NamedColor(nameof(Lotus_Pond_Green).Replace('_', ' '), Color.FromRgb(92, 137, 68), 114); } }
        public static NamedColor Deep_Forest { get { return new NamedColor(nameof(Deep_Forest).Replace('_', ' '), Color.FromRgb(68, 137, 112), 115); } }
        public static NamedColor Larkspur_Blue { get { return new NamedColor(nameof(Larkspur_Blue).Replace('_', ' '), Color.FromRgb(68, 101, 137), 116); } }
        public static NamedColor Glacier_Blue { get { return new NamedColor(nameof(Glacier_Blue).Replace('_', ' '), Color.FromRgb(68, 79, 137), 117); } }
        public static NamedColor Blackberry { get { return new NamedColor(nameof(Blackberry).Replace('_', ' '), Color.FromRgb(112, 68, 137), 118); } }
        /// <summary>
        /// Cabernet has the highest number, 119, and is the last entry in All. A color appended
        /// after it would take number 120 and must also go at the end of All to keep each number
        /// equal to its position there.
        /// </summary>
        public static NamedColor Cabernet { get { return new NamedColor(nameof(Cabernet).Replace('_', ' '), Color.FromRgb(137, 68, 101), 119); } }
    }
}
