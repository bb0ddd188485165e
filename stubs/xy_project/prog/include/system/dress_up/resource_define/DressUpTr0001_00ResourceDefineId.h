// Stand-in for the game project's generated ID header: a few items for xlser's sample workbook.
enum DressUpTr0001_00ResourceDefineId {
  ID_tops00_d01 =  1,
  ID_tops01_d01 =  2,
  ID_bottoms00_d01 =  3,
};
