// Stand-in for the game project's generated place header: a few places for xlser's sample workbook.
enum DressUpTr0001_00ResourceDefinePlace {
  PLACE_TOPS =  0, //  トップス
  PLACE_BOTTOMS =  1, //  ボトムス
  PLACE_HAT =  2, //  帽子
};
