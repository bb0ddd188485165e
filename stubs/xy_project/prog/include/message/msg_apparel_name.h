// Stand-in for the game project's generated message-number header:
// a few apparel messages for xlser's sample workbook.
//
// msg_apparel_name.h
//
#ifndef MSG_APPAREL_NAME_H
#define MSG_APPAREL_NAME_H

// ---------------------------------------------------------
// メッセージ番号
// ---------------------------------------------------------
#define	APPAREL_NAME_TOPS00		(100)
#define	APPAREL_NAME_TOPS01		(101)
#define	APPAREL_NAME_BOTTOMS00		(102)
#define	APPAREL_BRAND_00		(103)
#define	APPAREL_COLOR_00		(104)
#define	APPAREL_COLOR_01		(105)
#define	APPAREL_PATTERN_00		(106)
#define	APPAREL_PATTERN_01		(107)
#define	APPAREL_IMAGE_00		(108)
#define	APPAREL_KEYWORD_00		(109)

#endif
