/*
 * Turns an opening's width and height, a quantity, a unit id and a frame id into a list of cut
 * lengths and glass panels, in centimetres. Build chooses the formula family from free-text
 * price-list notes: any Foxy wording sends the unit to BuildFoxyWin, and everything else goes to
 * BuildPremier. Each builder starts from BaseResult, sorts the unit id into frame-only, hinged or
 * sliding, sets SystemLabel and sometimes Warning, then calls helpers that append lines through
 * AddFrame, AddRectBars and AddPanel. Every length is rounded to one decimal by R.
 * AggregateSummary later merges the lines of many units into totals for identical parts and sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientModel.EldalioSection.UPVCSegment.Assay.Cutting;

namespace ClientService.EldalioSection.UPVCSegment.Cutting
{
  /// <summary>
  /// محرك تخصيمات الشباك والأبواب ال UPVC — قسم UPVCSegment فقط (لا علاقة بالألومنيوم).
  /// Excel: بريمير (جدول 70/60) وفوكسي (جدول 114/88).
  /// </summary>
  public static class UpvcCuttingFormulaEngine
  {
    public const string PremierSectorLabel = "Premier / بريمير";
    public const string FoxySectorLabel = "فوكسي (مفصلي 60 / جرار 114)";
    public const string FoxyEcoSectorLabel = "فوكسي اقتصادي (مفصلي 50 / جرار 88)";

    /// <summary>
    /// Null or whitespace notes return false; otherwise the notes are trimmed and lower-cased
    /// invariantly, so "Premier" matches in any letter case; the Arabic spellings are matched
    /// ordinally.
    /// </summary>
    public static bool IsPremierPriceList(string? priceListNotes)
    {
      if (string.IsNullOrWhiteSpace(priceListNotes))
        return false;
      var notes = priceListNotes.Trim().ToLowerInvariant();
      return notes.Contains("premier", StringComparison.Ordinal)
        || notes.Contains("بريمير", StringComparison.Ordinal)
        || notes.Contains("بريميير", StringComparison.Ordinal);
    }

    /// <summary>
    /// Only the Arabic word is tested and no Foxy word is required, so this alone never routes
    /// Build to the Foxy formulas; it only chooses the economy variant once Foxy is detected.
    /// </summary>
    public static bool IsFoxyEcoPriceList(string? priceListNotes)
    {
      if (string.IsNullOrWhiteSpace(priceListNotes))
        return false;
      var notes = priceListNotes.Trim().ToLowerInvariant();
      return notes.Contains("اقتصادي", StringComparison.Ordinal);
    }

    /// <summary>
    /// The short Arabic form "فوكس" is a substring of "فوكسي", so that form alone already matches
    /// both spellings.
    /// </summary>
    public static bool IsFoxyWinPriceList(string? priceListNotes)
    {
      if (string.IsNullOrWhiteSpace(priceListNotes))
        return false;
      var notes = priceListNotes.Trim().ToLowerInvariant();
      return notes.Contains("foxy", StringComparison.Ordinal)
        || notes.Contains("فوكسي", StringComparison.Ordinal)
        || notes.Contains("فوكس", StringComparison.Ordinal);
    }

    /// <summary>True = فوكسي عادي، false = فوكسي اقتصادي.</summary>
    public static bool IsFoxyLargePriceList(string? priceListNotes) =>
      IsFoxyWinPriceList(priceListNotes) && !IsFoxyEcoPriceList(priceListNotes);

    /// <summary>
    /// Build itself never refuses a unit, because unmatched notes fall back to the Premier
    /// formulas; this is the only shown check that reports unsupported notes.
    /// </summary>
    public static bool SupportsCutting(string? priceListNotes) =>
      IsPremierPriceList(priceListNotes) || IsFoxyWinPriceList(priceListNotes);

    /// <summary>
    /// The economy test runs first, so "فوكسي اقتصادي" yields the economy label rather than the
    /// regular Foxy one; notes that match neither test, including null, get the Premier label.
    /// </summary>
    public static string SectorLabel(string? priceListNotes)
    {
      if (IsFoxyEcoPriceList(priceListNotes))
        return FoxyEcoSectorLabel;
      if (IsFoxyWinPriceList(priceListNotes))
        return FoxySectorLabel;
      return PremierSectorLabel;
    }

    public static UpvcCuttingUnitResult Build(
      int? upvcUnitId,
      int haliqId,
      float openingWidth,
      float openingHeight,
      int amount,
      int? glassTypeId,
      bool hasSilk,
      string unitName,
      int code,
      string? color = null,
      string? glass = null,
      string? glassType = null,
      string? silkType = null,
      string? notes = null,
      string? priceListNotes = null)
    {
      // Foxy is tested before Premier, so notes that mention both brands use the Foxy formulas;
      // the Premier builder never receives the notes.
      if (IsFoxyWinPriceList(priceListNotes))
        return BuildFoxyWin(upvcUnitId, haliqId, openingWidth, openingHeight, amount, glassTypeId, hasSilk,
          unitName, code, color, glass, glassType, silkType, notes, priceListNotes);

      return BuildPremier(upvcUnitId, haliqId, openingWidth, openingHeight, amount, glassTypeId, hasSilk,
        unitName, code, color, glass, glassType, silkType, notes);
    }

    /// <summary>
    /// The unit-id sets tested below are disjoint, so the order of the checks does not change the
    /// result; a null unit id becomes 0 and yields a frame-only result.
    /// </summary>
    private static UpvcCuttingUnitResult BuildPremier(
      int? upvcUnitId,
      int haliqId,
      float openingWidth,
      float openingHeight,
      int amount,
      int? glassTypeId,
      bool hasSilk,
      string unitName,
      int code,
      string? color,
      string? glass,
      string? glassType,
      string? silkType,
      string? notes)
    {
      var result = BaseResult(unitName, code, color, glass, glassType, silkType, notes, openingWidth, openingHeight, amount);

      var w = (decimal)openingWidth;
      var h = (decimal)openingHeight;
      // n is the quantity already clamped to at least 1 by BaseResult, not the raw amount
      // argument.
      var n = result.Amount;
      // System 70 (frame ids 13 or 14) changes only the labels and the window sash deduction
      // below; the frame and door formulas are the same for both systems.
      var system70 = IsSystem70(haliqId);
      var unit = upvcUnitId ?? 0;
      // Glass type ids 2 and 3 select the double-glazing bead label; every other id, including
      // null, counts as single.
      var doubleGlass = glassTypeId is 2 or 3;

      if (IsHaliqOnly(unit) || unit == 0)
      {
        result.SystemLabel = system70 ? "حلق — نظام 70" : "حلق — نظام 60";
        // Example: a 100 × 120 opening gives frame bars of 111 horizontal and 131 vertical, with 2
        // × n bars of each.
        AddFrame(result.Lines, w + 11m, h + 11m, n);
        return result;
      }

      if (IsHingedWindow1(unit))
      {
        // This value is passed as the sash deduction. Example: w = 100 with two leaves on system
        // 70 gives (100 − 6.8) / 2 = 46.6 per leaf.
        var buckleer = system70 ? 6.8m : 6m;
        result.SystemLabel = system70 ? "مفصلي 70 — 1 ضلفة شباك" : "مفصلي 60 — 1 ضلفة شباك";
        AddHingedWindowPremier(result.Lines, w, h, n, 1, buckleer, doorBeads: false, doubleGlass, hasSilk);
        return result;
      }

      if (IsHingedWindow2(unit))
      {
        var buckleer = system70 ? 6.8m : 6m;
        result.SystemLabel = system70 ? "مفصلي 70 — 2 ضلفة شباك" : "مفصلي 60 — 2 ضلفة شباك";
        AddHingedWindowPremier(result.Lines, w, h, n, 2, buckleer, doorBeads: false, doubleGlass, hasSilk);
        return result;
      }

      if (IsHingedDoor1(unit))
      {
        result.SystemLabel = system70 ? "مفصلي 70 — 1 ضلفة باب" : "مفصلي 60 — 1 ضلفة باب";
        // Doors always deduct 6 whatever the system, and doorBeads selects the larger glass and
        // bead deductions.
        AddHingedWindowPremier(result.Lines, w, h, n, 1, 6m, doorBeads: true, doubleGlass, hasSilk);
        return result;
      }

      if (IsHingedDoor2(unit))
      {
        result.SystemLabel = system70 ? "مفصلي 70 — 2 ضلفة باب" : "مفصلي 60 — 2 ضلفة باب";
        AddHingedWindowPremier(result.Lines, w, h, n, 2, 6m, doorBeads: true, doubleGlass, hasSilk);
        return result;
      }

      if (IsSliding2(unit))
      {
        result.SystemLabel = "جرار 100 — 2 ضلفة";
        // A leaf is (w + 0.8) / 2; for w = 150 that is 75.4.
        AddSlidingPremier(result.Lines, w, h, n, leafDiv: 2, leafWidthExtra: 0.8m, silkWidthExtra: 1.8m, hasSilk);
        return result;
      }

      if (IsSliding4(unit))
      {
        result.SystemLabel = "جرار 100 — 4 ضلفة";
        // A leaf is (w + 8) / 4; for w = 200 that is 52.
        AddSlidingPremier(result.Lines, w, h, n, leafDiv: 4, leafWidthExtra: 8m, silkWidthExtra: 10m, hasSilk);
        return result;
      }

      result.SystemLabel = "غير مدعوم بالكامل";
      result.Warning = "نوع الوحدة غير مربوط بجدول التخصيمات — راجع المصنع يدويًا.";
      // An unrecognised unit id still produces the frame lines, so the result is never empty, and
      // the Warning flags it for manual checking.
      AddFrame(result.Lines, w + 11m, h + 11m, n);
      return result;
    }

    private static UpvcCuttingUnitResult BuildFoxyWin(
      int? upvcUnitId,
      int haliqId,
      float openingWidth,
      float openingHeight,
      int amount,
      int? glassTypeId,
      bool hasSilk,
      string unitName,
      int code,
      string? color,
      string? glass,
      string? glassType,
      string? silkType,
      string? notes,
      string? priceListNotes)
    {
      // Foxy frames add only the 0.6 weld allowance wd, where Premier frames add 11.
      var result = BaseResult(unitName, code, color, glass, glassType, silkType, notes, openingWidth, openingHeight, amount);

      var w = (decimal)openingWidth;
      var h = (decimal)openingHeight;
      var n = result.Amount;
      var unit = upvcUnitId ?? 0;
      var doubleGlass = glassTypeId is 2 or 3;
      const decimal wd = 0.6m;
      // Any Foxy notes without the economy word use the regular (large) tables.
      var largeFoxy = !IsFoxyEcoPriceList(priceListNotes);

      if (IsHaliqOnly(unit) || unit == 0)
      {
        // Only frame ids in the sliding set get the sliding label; every other id, including
        // unknown ones, gets the hinged label.
        if (!IsMafsiliHaliq(haliqId) && IsJaraarHaliq(haliqId))
          result.SystemLabel = largeFoxy ? "فوكسي — حلق جرار 114" : "فوكسي اقتصادي — حلق جرار 88";
        else
          result.SystemLabel = largeFoxy ? "فوكسي — حلق مفصلي 60" : "فوكسي اقتصادي — حلق مفصلي 50";
        AddFrame(result.Lines, w + wd, h + wd, n);
        return result;
      }

      if (IsHingedWindow1(unit) || IsHingedDoor1(unit))
      {
        // Single-leaf windows and doors share one formula; isDoor changes only the label and the
        // bead and glass deductions, and the large and economy calls pass the same numbers.
        bool isDoor = IsHingedDoor1(unit);
        if (largeFoxy)
        {
          result.SystemLabel = isDoor ? "فوكسي مفصلي 60 — 1 ضلفة باب" : "فوكسي مفصلي 60 — 1 ضلفة شباك";
          AddFoxyHinged(result.Lines, w, h, n, 1, 2.5m, 2.5m, wd, isDoor, doubleGlass, hasSilk, true);
        }
        else
        {
          result.SystemLabel = isDoor ? "فوكسي اقتصادي مفصلي 50 — 1 ضلفة باب" : "فوكسي اقتصادي مفصلي 50 — 1 ضلفة شباك";
          AddFoxyHinged(result.Lines, w, h, n, 1, 2.5m, 2.5m, wd, isDoor, doubleGlass, hasSilk, true);
        }
        return result;
      }

      if (IsHingedWindow2(unit) || IsHingedDoor2(unit))
      {
        bool isDoor = IsHingedDoor2(unit);
        if (largeFoxy)
        {
          result.SystemLabel = isDoor ? "فوكسي مفصلي 60 — 2 ضلفة باب" : "فوكسي مفصلي 60 — 2 ضلفة شباك";
          // The large profile adds 2 to the width, the economy profile 2.5. Example: for w = 100,
          // a large leaf is (100 + 2) / 2 = 51, and an economy leaf is 51.25, which rounds to
          // 51.3.
          AddFoxyHinged(result.Lines, w, h, n, 2, 2m, 2.5m, wd, isDoor, doubleGlass, hasSilk, true);
        }
        else
        {
          result.SystemLabel = isDoor ? "فوكسي اقتصادي مفصلي 50 — 2 ضلفة باب" : "فوكسي اقتصادي مفصلي 50 — 2 ضلفة شباك";
          AddFoxyHinged(result.Lines, w, h, n, 2, 2.5m, 2.5m, wd, isDoor, doubleGlass, hasSilk, true);
        }
        return result;
      }

      if (IsSliding2(unit))
      {
        // Within the two-leaf sliding ids, 5 is the door and 4 the window.
        bool door = unit == 5;
        if (largeFoxy)
        {
          result.SystemLabel = door ? "فوكسي جرار 114 — 2 ضلفة باب" : "فوكسي جرار 114 — 2 ضلفة شباك";
          // Door and window differ in width extra, height deduction and screen width extra, while
          // the screen height deduction is fixed at 6.9 for the large profile.
          var wExtra = door ? 3m : 1m;
          var hDed = door ? 8.5m : 8m;
          var silkWExtra = door ? 3m : 1m;
          AddFoxySliding(result.Lines, w, h, n, 2, wExtra, hDed, silkWExtra, 6.9m, hasSilk, doubleGlass);
        }
        else
        {
          result.SystemLabel = door ? "فوكسي اقتصادي جرار 88 — 2 ضلفة باب" : "فوكسي اقتصادي جرار 88 — 2 ضلفة شباك";
          // The economy two-leaf profile uses the same numbers for doors and windows, so only the
          // label differs.
          AddFoxySliding(result.Lines, w, h, n, 2, 2m, 7m, 2m, 6.5m, hasSilk, doubleGlass);
        }
        return result;
      }

      if (IsSliding4(unit))
      {
        // Within the four-leaf sliding ids, 7 is the door and 6 the window.
        bool door = unit == 7;
        if (largeFoxy)
        {
          result.SystemLabel = door ? "فوكسي جرار 114 — 4 ضلفة باب" : "فوكسي جرار 114 — 4 ضلفة شباك";
          var wExtra = door ? 12m : 9m;
          var hDed = door ? 8m : 8.5m;
          var silkWExtra = door ? 3m : 1m;
          AddFoxySliding(result.Lines, w, h, n, 4, wExtra, hDed, silkWExtra, 6.9m, hasSilk, doubleGlass);
        }
        else
        {
          result.SystemLabel = door ? "فوكسي اقتصادي جرار 88 — 4 ضلفة باب" : "فوكسي اقتصادي جرار 88 — 4 ضلفة شباك";
          result.Warning = "تخصيمات 88 مل للـ 4 ضلفة غير مفصّلة في الجدول — راجع المصنع.";
          // The economy four-leaf case reuses the economy two-leaf numbers with four leaves, and
          // this is why the Warning is set.
          AddFoxySliding(result.Lines, w, h, n, 4, 2m, 7m, 2m, 6.5m, hasSilk, doubleGlass);
        }
        return result;
      }

      result.SystemLabel = "فوكسي — غير مدعوم بالكامل";
      result.Warning = "نوع الوحدة غير مربوط بجدول تخصيمات فوكسي — راجع المصنع يدويًا.";
      // The fallback still emits the frame with the Foxy weld allowance.
      AddFrame(result.Lines, w + wd, h + wd, n);
      return result;
    }

    /// <summary>فوكسي: حلق + ضلفة + باكيتة + زجاج، وبوكلير عند ضلفتين فأكثر.</summary>
    private static void AddFoxyHinged(
      List<UpvcCuttingLine> lines,
      decimal w,
      decimal h,
      int amount,
      int leafCount,
      decimal widthExtra,
      decimal heightExtra,
      decimal weld,
      bool doorBeads,
      bool doubleGlass,
      bool hasSilk,
      bool addBuckleer)
    {
      // The frame is the opening plus the weld allowance on each side, and it is counted once per
      // unit.
      AddFrame(lines, w + weld, h + weld, amount);

      // A single leaf takes the full width plus the extra, while more leaves share it equally; the
      // height extra does not depend on the leaf count.
      var leafW = leafCount == 1 ? R(w + widthExtra) : R((w + widthExtra) / leafCount);
      var leafH = R(h + heightExtra);
      var leafLabel = doorBeads ? "ضلفة الباب" : "ضلفة الشباك";
      // Sets are amount × leafCount, and AddRectBars doubles each set into two horizontal and two
      // vertical bars.
      AddRectBars(lines, leafLabel, leafW, leafH, amount * leafCount, "لحام ≈6مم");

      // Every shown caller passes true, so the extra rectangle appears whenever there are two or
      // more leaves; it is counted per unit, not per leaf, and sized half a centimetre under the
      // opening.
      if (addBuckleer && leafCount >= 2)
        AddRectBars(lines, "البوكلير", R(w - 0.5m), R(h - 0.5m), amount, "من الكاوتش للكاوتش − نصف سم");

      var glassDed = doorBeads ? 17.9m : 12.2m;
      var panelDed = doorBeads ? 18.9m : 13.2m;
      var glassPacket = doubleGlass ? "باكيتة دبل 20" : "باكيتة سنجل 6";
      // Math.Max keeps each size at 1 cm or more, so a very small leaf still yields bead and glass
      // lines instead of being dropped by the size check in AddRectBars.
      AddRectBars(lines,
        glassPacket,
        R(Math.Max(1m, leafW - glassDed)),
        R(Math.Max(1m, leafH - glassDed)),
        amount * leafCount,
        "");
      AddPanel(lines,
        "الزجاج",
        R(Math.Max(1m, leafW - panelDed)),
        R(Math.Max(1m, leafH - panelDed)),
        amount * leafCount,
        "");

      // The screen is sized like one leaf and counted once per unit, not per leaf.
      if (hasSilk)
        AddRectBars(lines, "ضلفة سلك", leafW, leafH, amount, "عند وجود سلك");
    }

    private static void AddFoxySliding(
      List<UpvcCuttingLine> lines,
      decimal w,
      decimal h,
      int amount,
      int leafDiv,
      decimal wExtra,
      decimal hDed,
      decimal silkWExtra,
      decimal silkHDed,
      bool hasSilk,
      bool doubleGlass)
    {
      // The weld allowance is fixed at 0.6 here; it equals the wd that BuildFoxyWin passes to the
      // hinged helper.
      AddFrame(lines, w + 0.6m, h + 0.6m, amount);

      // Example (large two-leaf window, 100 × 120): leaf 50.5 × 112, bead 40 × 101.5, glass 39 ×
      // 100.5.
      var leafW = R((w + wExtra) / leafDiv);
      var leafH = R(h - hDed);
      AddRectBars(lines, "ضلفة الشباك", leafW, leafH, amount * leafDiv, "لحام ≈6مم");
      var glassPacket = doubleGlass ? "باكيتة دبل 20" : "باكيتة سنجل 6";
      AddRectBars(lines,
        glassPacket,
        R(Math.Max(1m, leafW - 10.5m)),
        R(Math.Max(1m, leafH - 10.5m)),
        amount * leafDiv,
        "");
      AddPanel(lines,
        "الزجاج",
        R(Math.Max(1m, leafW - 11.5m)),
        R(Math.Max(1m, leafH - 11.5m)),
        amount * leafDiv,
        "");

      if (hasSilk)
      {
        // The screen width is always halved, whatever leafDiv is, and one screen is counted per
        // unit.
        var silkW = R((w + silkWExtra) / 2m);
        var silkH = R(h - silkHDed);
        AddRectBars(lines, "ضلفة سلك", silkW, silkH, amount, "");
      }

      // The "طبة وسكينة" line has the same length as the leaf height, is clamped to 1 cm, and is
      // always added at two per unit.
      lines.Add(new UpvcCuttingLine
      {
        Group = "طبة وسكينة",
        PartName = "طبة وسكينة",
        Orientation = "طولي",
        LengthCm = R(Math.Max(1m, h - hDed)),
        Qty = amount * 2,
        Notes = "ارتفاع"
      });
    }

    private static void AddHingedWindowPremier(
      List<UpvcCuttingLine> lines,
      decimal w,
      decimal h,
      int amount,
      int leafCount,
      decimal sashDed,
      bool doorBeads,
      bool doubleGlass,
      bool hasSilk)
    {
      // صندوق الشباك: فتحة + 11 سم
      var frameW = R(w + 11m);
      var frameH = R(h + 11m);
      AddFrame(lines, frameW, frameH, amount);

      // ضلفة: صندوق واحد / اثنتان ضلفتين متساويتين
      var leafW = leafCount == 1 ? R(w - sashDed) : R((w - sashDed) / leafCount);
      // The height deduction is the same as the width deduction and does not depend on the leaf
      // count.
      var leafH = R(h - sashDed);

      var leafLabel = doorBeads ? "ضلفة الباب" : "ضلفة الشباك";
      AddRectBars(lines, leafLabel, leafW, leafH, amount * leafCount, "ميتير / لحام ≈6مم");

      // Unlike the Foxy helper, there is no lower clamp here, so a leaf smaller than the deduction
      // gives non-positive sizes, and AddRectBars and AddPanel then skip those lines silently.
      var glassDed = doorBeads ? 17.9m : 12.2m;
      var panelDed = doorBeads ? 18.9m : 13.2m;

      var glassPacket = doubleGlass ? "باكيتة دبل 20" : "باكيتة سنجل 35";
      AddRectBars(lines,
        glassPacket,
        R(leafW - glassDed),
        R(leafH - glassDed),
        amount * leafCount,
        "");
      AddPanel(lines,
        "الزجاج",
        R(leafW - panelDed),
        R(leafH - panelDed),
        amount * leafCount,
        "");

      if (hasSilk)
        AddRectBars(lines, "ضلفة سلك", leafW, leafH, amount, "عند وجود سلك");
    }

    private static void AddSlidingPremier(
      List<UpvcCuttingLine> lines,
      decimal w,
      decimal h,
      int amount,
      int leafDiv,
      decimal leafWidthExtra,
      decimal silkWidthExtra,
      bool hasSilk)
    {
      var frameW = R(w + 10.8m);
      var frameH = R(h + 10.8m);
      AddFrame(lines, frameW, frameH, amount);

      // The frame adds 10.8 rather than 11, and the leaf height is the opening height minus 7 for
      // both leaf counts.
      var leafW = R((w + leafWidthExtra) / leafDiv);
      var leafH = R(h - 7m);
      AddRectBars(lines, "ضلفة الشباك", leafW, leafH, amount * leafDiv, "ميتير / لحام ≈6مم");
      AddRectBars(lines, "باكيتة", R(leafW - 10.5m), R(leafH - 10.5m), amount * leafDiv, "");

      if (hasSilk)
      {
        // The screen count is half the leaves per unit (1 for two leaves, 2 for four). Example: w
        // = 200 with four leaves gives 52 cm leaves and 52.5 cm screens.
        var silkW = R((w + silkWidthExtra) / leafDiv);
        var silkH = R(h - 6m);
        AddRectBars(lines, "ضلفة سلك", silkW, silkH, amount * Math.Max(1, leafDiv / 2), "");
      }

      // The glass is appended after the screen, so the line order differs from the Foxy sliding
      // helper; the sizes are the same leaf minus 11.5.
      AddPanel(lines, "الزجاج", R(leafW - 11.5m), R(leafH - 11.5m), amount * leafDiv, "");
      // This length is the opening height minus 7.5 with no clamp, and two are added per unit.
      lines.Add(new UpvcCuttingLine
      {
        Group = "طبة وسكينة",
        PartName = "طبة وسكينة",
        Orientation = "طولي",
        LengthCm = R(h - 7.5m),
        Qty = amount * 2,
        Notes = "ارتفاع"
      });
    }

    /// <summary>
    /// Lines merge only when group, part, orientation, length, width and notes all match, so equal
    /// sizes with different notes stay separate; their quantities are summed. The result is ordered
    /// by the text fields using the default string comparer, then longest first, and empty input
    /// gives an empty list.
    /// </summary>
    public static List<UpvcCuttingLine> AggregateSummary(IEnumerable<UpvcCuttingUnitResult> units) =>
      units
        .SelectMany(u => u.Lines)
        .GroupBy(l => new { l.Group, l.PartName, l.Orientation, l.LengthCm, l.WidthCm, l.Notes })
        .Select(g => new UpvcCuttingLine
        {
          Group = g.Key.Group,
          PartName = g.Key.PartName,
          Orientation = g.Key.Orientation,
          LengthCm = g.Key.LengthCm,
          WidthCm = g.Key.WidthCm,
          Notes = g.Key.Notes,
          Qty = g.Sum(x => x.Qty)
        })
        .OrderBy(l => l.Group)
        .ThenBy(l => l.PartName)
        .ThenBy(l => l.Orientation)
        .ThenByDescending(l => l.LengthCm)
        .ToList();

    /// <summary>
    /// The quantity is clamped so that zero or negative amounts become 1; the opening sizes are
    /// stored as the raw floats.
    /// </summary>
    private static UpvcCuttingUnitResult BaseResult(
      string unitName,
      int code,
      string? color,
      string? glass,
      string? glassType,
      string? silkType,
      string? notes,
      float openingWidth,
      float openingHeight,
      int amount) => new()
    {
      Code = code,
      UnitName = unitName,
      Color = color,
      Glass = glass,
      GlassType = glassType,
      SilkType = silkType,
      Notes = notes,
      OpeningWidth = openingWidth,
      OpeningHeight = openingHeight,
      Amount = Math.Max(1, amount)
    };

    /// <summary>
    /// R is applied again here; rounding a value that is already rounded leaves it unchanged.
    /// </summary>
    private static void AddFrame(List<UpvcCuttingLine> lines, decimal frameW, decimal frameH, int amount) =>
      AddRectBars(lines, "الحلق", R(frameW), R(frameH), amount, "ميتير / لحام ≈6مم");

    /// <summary>
    /// Each rectangle becomes two lines, horizontal from the width and vertical from the height,
    /// each with quantity 2 × sets; any non-positive size or count adds nothing.
    /// </summary>
    private static void AddRectBars(
      List<UpvcCuttingLine> lines,
      string group,
      decimal width,
      decimal height,
      int sets,
      string notes)
    {
      if (width <= 0 || height <= 0 || sets <= 0)
        return;

      lines.Add(new UpvcCuttingLine
      {
        Group = group,
        PartName = group + " أفقي",
        Orientation = "أفقي",
        LengthCm = width,
        Qty = 2 * sets,
        Notes = notes
      });
      lines.Add(new UpvcCuttingLine
      {
        Group = group,
        PartName = group + " رأسي",
        Orientation = "رأسي",
        LengthCm = height,
        Qty = 2 * sets,
        Notes = notes
      });
    }

    /// <summary>
    /// A panel is a single line with the height as LengthCm and the width in WidthCm, and its
    /// quantity is not doubled.
    /// </summary>
    private static void AddPanel(
      List<UpvcCuttingLine> lines,
      string group,
      decimal width,
      decimal height,
      int qty,
      string notes)
    {
      if (width <= 0 || height <= 0 || qty <= 0)
        return;

      lines.Add(new UpvcCuttingLine
      {
        Group = group,
        PartName = group,
        Orientation = "لوح",
        LengthCm = height,
        WidthCm = width,
        Qty = qty,
        Notes = notes
      });
    }

    /// <summary>
    /// Midpoints round away from zero, so 51.25 becomes 51.3 where banker's rounding would give
    /// 51.2.
    /// </summary>
    private static decimal R(decimal v) => Math.Round(v, 1, MidpointRounding.AwayFromZero);

    // معرفات الشيت 13/14 (مفصلي كبير / جرار كبير) = نظام 70
    private static bool IsSystem70(int haliqId) => haliqId is 13 or 14;

    private static bool IsHingedKabir(int haliqId) => haliqId == 13;

    private static bool IsHingedSaghir(int haliqId) => haliqId == 12;

    private static bool IsSlidingKabir(int haliqId) => haliqId == 14;

    private static bool IsSlidingSaghir(int haliqId) => haliqId == 11;

    /// <summary>مفصلي (2 / 12 / 13 / 19).</summary>
    private static bool IsMafsiliHaliq(int haliqId) =>
      haliqId == 2 || haliqId is 12 or 13 || haliqId == 19;

    /// <summary>جرار (1 / 11 / 14 / 18).</summary>
    private static bool IsJaraarHaliq(int haliqId) =>
      haliqId is 1 or 11 or 14 or 18;

    /// <summary>
    /// Unit ids in this set, and 0 from a null unit id, produce frame-only results in both
    /// builders.
    /// </summary>
    private static bool IsHaliqOnly(int unit) => unit is 1 or 2 or 11 or 12 or 13 or 14 or 18 or 19;

    private static bool IsHingedWindow1(int unit) => unit is 8 or 16 or 17;

    private static bool IsHingedWindow2(int unit) => unit is 3 or 15;

    private static bool IsHingedDoor1(int unit) => unit is 10;

    private static bool IsHingedDoor2(int unit) => unit is 9;

    private static bool IsSliding2(int unit) => unit is 4 or 5;

    private static bool IsSliding4(int unit) => unit is 6 or 7;
  }
}
