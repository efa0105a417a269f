/*
 * Resolves a bank number and a code byte to a maker name with two nested switches. The outer
 * switch selects a bank from 1 to 19, and the inner switch matches the code byte exactly, top bit
 * included. A named label assigns the out string and returns true at once, which ends the call.
 * Every other path leaves both switches and reaches the single fallback, which assigns an empty
 * string and returns false: an unknown bank, a code in a bank's list of bare labels, or a code
 * with no label at all. The method reads and writes no fields, so each result depends only on its
 * two arguments.
 */
namespace CyvoMex.Hardware.Memory.Generated;

internal static partial class JEP106ManufacturerMapping
{
    /// <summary>
    /// Follows the Try pattern: the bool says whether a name was found, and name is assigned on
    /// every path, to a literal on a hit and to string.Empty otherwise, so callers need no null
    /// check. Neither argument is masked, shifted or range-checked before matching. Example: bank 1
    /// with code 137 (0b10001001) hits a named label and returns true. Bank 1 with code 9
    /// (0b0001001, the same low seven bits without the top bit) hits a bare label and returns
    /// false, so a caller that strips the top bit loses the match.
    /// </summary>
    public static bool TryGetBankName(int bank, byte code, out string name)
    {
        // There is no default label. Any bank other than 1 through 19, including 0, negative
        // values and values of 20 or more, matches nothing and goes straight past the closing
        // brace to the fallback at the end. The bank is only compared, never used in arithmetic or
        // as an index, so extreme values such as int.MaxValue cannot overflow or throw; they take
        // that fallback path. Adding a bank means adding a new case section here with its own
        // inner switch and closing break.
        switch (bank)
        {
            // Bank 1 has the complete layout that most banks share. For every n from 1 to 126,
            // exactly one of n and n + 128 is named, and for n from 3 to 124 the other one is a
            // bare label. That gives 126 named codes, 122 bare labels and eight values in neither
            // list: 0, 125, 126, 127, 128, 129, 130 and 255. A code from those eight matches
            // nothing here, and the call returns false.
            case 1:
                // Switches on the byte itself, so any of the 256 byte values can arrive here. The
                // split between the two lists follows the count of set bits: every named code has
                // an odd count and every bare label an even one. Trace: 7 is 0b111 with three bits
                // and is named; 3 is 0b11 with two bits and is bare. Nothing in the method checks
                // this split, so a new label that breaks it still builds and runs.
                switch (code)
                {
                    // These labels share the single break below and give the same result as a code
                    // that is not listed at all: control leaves the inner switch, hits the bank's
                    // closing break and reaches the false fallback. Their effect is on editing. C#
                    // rejects a duplicate case label at build time, so to give one of these codes
                    // a name, its label has to be removed from this list first.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Single exit for all 122 bare labels of bank 1. It jumps to the statement
                        // after the inner switch, which is the bank's closing break, so name is
                        // still unassigned here. C# accepts that because the only route from here
                        // to the end of the method passes the fallback assignment. Trace: bank 1
                        // with code 10 (0b1010, two bits) arrives here, and the call returns false
                        // with an empty name.
                        break;
                    // Each named section assigns name and returns in one line, so it needs no
                    // break. The return ends the section, which meets the C# rule that a case
                    // section must not run into the next one. Returning here also means the outer
                    // switch's remaining sections and the fallback are skipped on a hit. Trace:
                    // bank 1 with code 1 sets the literal on this line and returns true at once.
                    case 1: name = "AMD"; return true;
                    case 2: name = "AMI"; return true;
                    // Named labels are written in order of their low seven bits rather than by
                    // value: 1, 2, then 131 (128 + 3), 4, then 133 (128 + 5) and 134 (128 + 6).
                    // Each step takes whichever of n or n + 128 has an odd count of set bits. 3
                    // has two set bits, so its partner 131, with three, is the named one and 3
                    // itself is bare. The order of case labels has no effect on matching, because
                    // each label is distinct.
                    case 131: name = "Fairchild"; return true;
                    case 4: name = "RAMXEED Limited"; return true;
                    case 133: name = "GTE"; return true;
                    case 134: name = "Harris"; return true;
                    case 7: name = "Hitachi"; return true;
                    case 8: name = "Inmos"; return true;
                    case 137: name = "Intel"; return true;
                    case 138: name = "I.T.T."; return true;
                    case 11: name = "Intersil"; return true;
                    case 140: name = "Monolithic Memories"; return true;
                    case 13: name = "Mostek"; return true;
                    case 14: name = "Freescale (Motorola)"; return true;
                    case 143: name = "National"; return true;
                    case 16: name = "NEC"; return true;
                    case 145: name = "RCA"; return true;
                    case 146: name = "Raytheon"; return true;
                    case 19: name = "Synaptics"; return true;
                    case 148: name = "Seeq"; return true;
                    case 21: name = "NXP (Philips)"; return true;
                    case 22: name = "Synertek"; return true;
                    case 151: name = "Texas Instruments"; return true;
                    case 152: name = "Kioxia Corporation"; return true;
                    case 25: name = "Xicor"; return true;
                    case 26: name = "Zilog"; return true;
                    case 155: name = "Eurotechnique"; return true;
                    case 28: name = "Mitsubishi"; return true;
                    case 157: name = "Lucent (AT&T)"; return true;
                    case 158: name = "Exel"; return true;
                    case 31: name = "Atmel"; return true;
                    case 32: name = "STMicroelectronics"; return true;
                    case 161: name = "Lattice Semi."; return true;
                    case 162: name = "NCR"; return true;
                    case 35: name = "Wafer Scale Integration"; return true;
                    case 164: name = "IBM"; return true;
                    case 37: name = "Tristar"; return true;
                    case 38: name = "Visic"; return true;
                    case 167: name = "Intl. CMOS Technology"; return true;
                    case 168: name = "SSSI"; return true;
                    case 41: name = "Microchip Technology"; return true;
                    case 42: name = "Ricoh Ltd"; return true;
                    case 171: name = "VLSI"; return true;
                    case 44: name = "Micron Technology"; return true;
                    case 173: name = "SK Hynix"; return true;
                    case 174: name = "OKI Semiconductor"; return true;
                    case 47: name = "ACTEL"; return true;
                    case 176: name = "Sharp"; return true;
                    case 49: name = "Catalyst"; return true;
                    case 50: name = "Panasonic"; return true;
                    case 179: name = "IDT"; return true;
                    case 52: name = "Cypress"; return true;
                    case 181: name = "DEC"; return true;
                    case 182: name = "LSI Logic"; return true;
                    case 55: name = "Zarlink (Plessey)"; return true;
                    case 56: name = "UTMC"; return true;
                    case 185: name = "Thinking Machine"; return true;
                    case 186: name = "Thomson CSF"; return true;
                    case 59: name = "Integrated CMOS (Vertex)"; return true;
                    case 188: name = "Honeywell"; return true;
                    case 61: name = "Tektronix"; return true;
                    case 62: name = "Oracle Corporation"; return true;
                    case 191: name = "Silicon Storage Technology"; return true;
                    case 64: name = "ProMos/Mosel Vitelic"; return true;
                    case 193: name = "Infineon (Siemens)"; return true;
                    case 194: name = "Macronix"; return true;
                    case 67: name = "Xerox"; return true;
                    case 196: name = "Plus Logic"; return true;
                    case 69: name = "SanDisk Technologies Inc"; return true;
                    case 70: name = "Elan Circuit Tech."; return true;
                    case 199: name = "European Silicon Str."; return true;
                    case 200: name = "Apple Computer"; return true;
                    case 73: name = "Xilinx"; return true;
                    case 74: name = "Compaq"; return true;
                    case 203: name = "Protocol Engines"; return true;
                    case 76: name = "SCI"; return true;
                    case 205: name = "ABLIC"; return true;
                    case 206: name = "Samsung"; return true;
                    case 79: name = "I3 Design System"; return true;
                    case 208: name = "Klic"; return true;
                    case 81: name = "Crosspoint Solutions"; return true;
                    case 82: name = "Alliance Memory Inc"; return true;
                    case 211: name = "Tandem"; return true;
                    case 84: name = "Hewlett-Packard"; return true;
                    case 213: name = "Integrated Silicon Solutions"; return true;
                    case 214: name = "Brooktree"; return true;
                    case 87: name = "New Media"; return true;
                    case 88: name = "MHS Electronic"; return true;
                    case 217: name = "Performance Semi."; return true;
                    case 218: name = "Winbond Electronic"; return true;
                    case 91: name = "Kawasaki Steel"; return true;
                    case 220: name = "Bright Micro"; return true;
                    case 93: name = "TECMAR"; return true;
                    case 94: name = "Exar"; return true;
                    case 223: name = "PCMCIA"; return true;
                    case 224: name = "LG Semi (Goldstar)"; return true;
                    case 97: name = "Northern Telecom"; return true;
                    case 98: name = "Sanyo"; return true;
                    case 227: name = "Array Microsystems"; return true;
                    case 100: name = "Crystal Semiconductor"; return true;
                    case 229: name = "Analog Devices"; return true;
                    case 230: name = "PMC-Sierra"; return true;
                    case 103: name = "Asparix"; return true;
                    case 104: name = "Convex Computer"; return true;
                    case 233: name = "Quality Semiconductor"; return true;
                    case 234: name = "Nimbus Technology"; return true;
                    case 107: name = "Transwitch"; return true;
                    case 236: name = "Micronas (ITT Intermetall)"; return true;
                    case 109: name = "Cannon"; return true;
                    case 110: name = "Altera"; return true;
                    case 239: name = "NEXCOM"; return true;
                    case 112: name = "Qualcomm"; return true;
                    case 241: name = "Sony"; return true;
                    case 242: name = "Cray Research"; return true;
                    case 115: name = "AMS(Austria Micro)"; return true;
                    case 244: name = "Vitesse"; return true;
                    case 117: name = "Aster Electronics"; return true;
                    case 118: name = "Bay Networks (Synoptic)"; return true;
                    case 247: name = "Zentrum/ZMD"; return true;
                    case 248: name = "TRW"; return true;
                    case 121: name = "Thesys"; return true;
                    case 122: name = "Solbourne Computer"; return true;
                    case 251: name = "Allied-Signal"; return true;
                    case 124: name = "Dialog Semiconductor"; return true;
                    // These are the last two named codes of the bank: 253 is 0b11111101 and 254 is
                    // 0b11111110, with seven set bits each. Their partners 125 and 126 have six
                    // bits but, unlike the lower partners, are not in the bare list. They still
                    // return false, because an unlisted code leaves the switch the same way a bare
                    // one does.
                    case 253: name = "Media Vision"; return true;
                    case 254: name = "Numonyx Corporation"; return true;
                }
                // Ends the bank 1 section. C# does not let control run from one case section into
                // the next, so this break is required, even though control reaches it only when
                // the inner switch found no named match. It sends execution past the outer switch
                // to the fallback.
                break;
            // Bank 2 uses the same 122 bare values as bank 1, so its set of unnamed codes is
            // identical; only the strings attached to the named codes differ. The same code can
            // therefore give two different names depending on the bank argument, for example code
            // 1 in bank 1 versus code 1 in bank 2. A caller has to supply the bank as well as the
            // code.
            case 2:
                // Matches by exact byte value, like every inner switch. Code 152 (0b10011000,
                // three set bits) is named in this bank. Code 24, which has the same low seven
                // bits and an even count of two, is a bare label and gives false. Passing 24 when
                // the stored byte was 152 would therefore lose the name, so callers must keep the
                // top bit.
                switch (code)
                {
                    // Trace within this list: 34 (0b100010, two set bits) is bare here, while its
                    // partner 162 (0b10100010, three bits) is named below. Both lists in this bank
                    // cover the same values as in bank 1, so a caller probing every code gets the
                    // same pattern of true and false results in banks 1 and 2.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Bank 2's bare labels exit here. Nothing between this point and the
                        // fallback writes name, so a bare match cannot return a value left over
                        // from another branch. The out parameter receives string.Empty only after
                        // both switches are left.
                        break;
                    // A hit allocates nothing. name receives a reference to a literal, and C#
                    // interns string literals, so repeated calls for the same pair return the same
                    // string instance.
                    case 1: name = "Cirrus Logic"; return true;
                    case 2: name = "National Instruments"; return true;
                    case 131: name = "ILC Data Device"; return true;
                    case 4: name = "Alcatel Mietec"; return true;
                    case 133: name = "Micro Linear"; return true;
                    case 134: name = "Univ. of NC"; return true;
                    case 7: name = "JTAG Technologies"; return true;
                    case 8: name = "BAE Systems (Loral)"; return true;
                    case 137: name = "Nchip"; return true;
                    case 138: name = "Galileo Tech"; return true;
                    case 11: name = "Bestlink Systems"; return true;
                    case 140: name = "Graychip"; return true;
                    case 13: name = "GENNUM"; return true;
                    case 14: name = "Imagination Technologies Limited"; return true;
                    case 143: name = "Robert Bosch"; return true;
                    case 16: name = "Chip Express"; return true;
                    case 145: name = "DATARAM"; return true;
                    case 146: name = "United Microelectronics Corp"; return true;
                    case 19: name = "TCSI"; return true;
                    case 148: name = "Smart Modular"; return true;
                    case 21: name = "Hughes Aircraft"; return true;
                    case 22: name = "Lanstar Semiconductor"; return true;
                    case 151: name = "Qlogic"; return true;
                    case 152: name = "Kingston"; return true;
                    case 25: name = "Music Semi"; return true;
                    case 26: name = "Ericsson Components"; return true;
                    case 155: name = "SpaSE"; return true;
                    case 28: name = "Eon Silicon Devices"; return true;
                    case 157: name = "Integrated Silicon Solution (ISSI)"; return true;
                    case 158: name = "DoD"; return true;
                    case 31: name = "Integ. Memories Tech."; return true;
                    case 32: name = "Corollary Inc"; return true;
                    case 161: name = "Dallas Semiconductor"; return true;
                    case 162: name = "Omnivision"; return true;
                    case 35: name = "EIV(Switzerland)"; return true;
                    case 164: name = "Novatel Wireless"; return true;
                    case 37: name = "Zarlink (Mitel)"; return true;
                    case 38: name = "Clearpoint"; return true;
                    case 167: name = "Cabletron"; return true;
                    case 168: name = "STEC (Silicon Tech)"; return true;
                    case 41: name = "Vanguard"; return true;
                    case 42: name = "Hagiwara Solutions Co Ltd"; return true;
                    case 171: name = "Vantis"; return true;
                    case 44: name = "Celestica"; return true;
                    case 173: name = "Century"; return true;
                    case 174: name = "Hal Computers"; return true;
                    case 47: name = "Rohm Company Ltd"; return true;
                    case 176: name = "Juniper Networks"; return true;
                    case 49: name = "Libit Signal Processing"; return true;
                    case 50: name = "Mushkin Enhanced Memory"; return true;
                    case 179: name = "Tundra Semiconductor"; return true;
                    case 52: name = "Adaptec Inc"; return true;
                    case 181: name = "LightSpeed Semi."; return true;
                    case 182: name = "ZSP Corp"; return true;
                    case 55: name = "AMIC Technology"; return true;
                    case 56: name = "Adobe Systems"; return true;
                    case 185: name = "Dynachip"; return true;
                    case 186: name = "PNY Technologies Inc"; return true;
                    case 59: name = "Newport Digital"; return true;
                    case 188: name = "MMC Networks"; return true;
                    case 61: name = "T Square"; return true;
                    case 62: name = "Seiko Epson"; return true;
                    case 191: name = "Broadcom"; return true;
                    case 64: name = "Viking Components"; return true;
                    case 193: name = "V3 Semiconductor"; return true;
                    case 194: name = "Flextronics (Orbit Semiconductor)"; return true;
                    case 67: name = "Suwa Electronics"; return true;
                    case 196: name = "Transmeta"; return true;
                    case 69: name = "Micron CMS"; return true;
                    case 70: name = "American Computer Digital Components"; return true;
                    case 199: name = "Enhance 3000 Inc"; return true;
                    case 200: name = "Tower Semiconductor"; return true;
                    case 73: name = "CPU Design"; return true;
                    case 74: name = "Price Point"; return true;
                    case 203: name = "Maxim Integrated Product"; return true;
                    case 76: name = "Tellabs"; return true;
                    case 205: name = "Centaur Technology"; return true;
                    case 206: name = "Unigen Corporation"; return true;
                    case 79: name = "Transcend Information"; return true;
                    case 208: name = "Memory Card Technology"; return true;
                    case 81: name = "CKD Corporation Ltd"; return true;
                    case 82: name = "Capital Instruments Inc"; return true;
                    case 211: name = "Aica Kogyo Ltd"; return true;
                    case 84: name = "Linvex Technology"; return true;
                    case 213: name = "MSC Vertriebs GmbH"; return true;
                    case 214: name = "AKM Company Ltd"; return true;
                    case 87: name = "Dynamem Inc"; return true;
                    case 88: name = "NERA ASA"; return true;
                    case 217: name = "GSI Technology"; return true;
                    case 218: name = "Dane-Elec (C Memory)"; return true;
                    case 91: name = "Acorn Computers"; return true;
                    case 220: name = "Lara Technology"; return true;
                    case 93: name = "Oak Technology Inc"; return true;
                    case 94: name = "Itec Memory"; return true;
                    case 223: name = "Tanisys Technology"; return true;
                    case 224: name = "Truevision"; return true;
                    case 97: name = "Wintec Industries"; return true;
                    case 98: name = "Super PC Memory"; return true;
                    case 227: name = "MGV Memory"; return true;
                    case 100: name = "Galvantech"; return true;
                    case 229: name = "Gadzoox Networks"; return true;
                    case 230: name = "Multi Dimensional Cons."; return true;
                    case 103: name = "GateField"; return true;
                    case 104: name = "Integrated Memory System"; return true;
                    case 233: name = "Triscend"; return true;
                    case 234: name = "XaQti"; return true;
                    case 107: name = "Goldenram"; return true;
                    case 236: name = "Clear Logic"; return true;
                    case 109: name = "Cimaron Communications"; return true;
                    case 110: name = "Nippon Steel Semi. Corp"; return true;
                    case 239: name = "Advantage Memory"; return true;
                    case 112: name = "AMCC"; return true;
                    case 241: name = "LeCroy"; return true;
                    case 242: name = "Yamaha Corporation"; return true;
                    case 115: name = "Digital Microwave"; return true;
                    case 244: name = "NetLogic Microsystems"; return true;
                    case 117: name = "MIMOS Semiconductor"; return true;
                    case 118: name = "Advanced Fibre"; return true;
                    case 247: name = "BF Goodrich Data."; return true;
                    case 248: name = "Epigram"; return true;
                    // The string for bank 2 code 121 is identical to the one for bank 6 code 171,
                    // so the mapping from pairs to names is not one-to-one. Code that inverts it,
                    // for example a dictionary keyed by name, would meet duplicate keys.
                    case 121: name = "Acbel Polytech Inc"; return true;
                    case 122: name = "Apacer Technology"; return true;
                    case 251: name = "Admor Memory"; return true;
                    case 124: name = "FOXCONN"; return true;
                    case 253: name = "Quadratics Superconductor"; return true;
                    // Code 254 (0b11111110) is the highest named code of the bank. Code 255 has
                    // eight set bits, an even count, and is in neither list, so bank 2 with 255
                    // returns false.
                    case 254: name = "3COM"; return true;
                }
                // Closes bank 2. Without this break the section would run into the case 3 label,
                // which C# forbids, so each bank section must end this way.
                break;
            // Bank 3 keeps the complete layout. Example: 161 (0b10100001, three bits) is named,
            // and 33 (0b100001, two bits) is bare. Code 161 is also named in bank 2, and the two
            // banks give different strings for it, chosen only by the bank argument.
            case 3:
                // Matching is by value, not by position, so the interleaved order of the named
                // labels costs nothing at run time. Trace: bank 3 with code 200 (0b11001000, three
                // bits) takes its named section and returns true. With code 72 (0b1001000, two
                // bits) it takes a bare label and returns false.
                switch (code)
                {
                    // The bare list of bank 3 holds the same values as those of banks 1 and 2.
                    // Each inner switch is independent, so the same label can appear in several
                    // banks without conflict. A change to one bank's list leaves the others
                    // untouched.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Bare codes of bank 3 leave through this break. Example: code 96
                        // (0b1100000, two bits) ends here and returns false, while its partner
                        // 224, with three bits, is named below.
                        break;
                    // Named sections of bank 3 start here. A new section needs the label, the
                    // assignment and return true. Leaving out the return would let the section run
                    // off its end, which C# rejects at build time.
                    case 1: name = "Camintonn Corporation"; return true;
                    case 2: name = "ISOA Incorporated"; return true;
                    case 131: name = "Agate Semiconductor"; return true;
                    case 4: name = "ADMtek Incorporated"; return true;
                    case 133: name = "HYPERTEC"; return true;
                    case 134: name = "Adhoc Technologies"; return true;
                    case 7: name = "MOSAID Technologies"; return true;
                    case 8: name = "Ardent Technologies"; return true;
                    case 137: name = "Switchcore"; return true;
                    case 138: name = "Cisco Systems Inc"; return true;
                    case 11: name = "Allayer Technologies"; return true;
                    case 140: name = "WorkX AG (Wichman)"; return true;
                    case 13: name = "Oasis Semiconductor"; return true;
                    case 14: name = "Novanet Semiconductor"; return true;
                    case 143: name = "E-M Solutions"; return true;
                    case 16: name = "Power General"; return true;
                    case 145: name = "Advanced Hardware Arch."; return true;
                    case 146: name = "Inova Semiconductors GmbH"; return true;
                    case 19: name = "Telocity"; return true;
                    case 148: name = "Delkin Devices"; return true;
                    case 21: name = "Symagery Microsystems"; return true;
                    case 22: name = "C-Port Corporation"; return true;
                    case 151: name = "SiberCore Technologies"; return true;
                    case 152: name = "Southland Microsystems"; return true;
                    case 25: name = "Malleable Technologies"; return true;
                    case 26: name = "Kendin Communications"; return true;
                    case 155: name = "Great Technology Microcomputer"; return true;
                    case 28: name = "Sanmina Corporation"; return true;
                    case 157: name = "HADCO Corporation"; return true;
                    case 158: name = "Corsair"; return true;
                    case 31: name = "Actrans System Inc"; return true;
                    case 32: name = "ALPHA Technologies"; return true;
                    case 161: name = "Silicon Laboratories Inc (Cygnal)"; return true;
                    case 162: name = "Artesyn Technologies"; return true;
                    case 35: name = "Align Manufacturing"; return true;
                    case 164: name = "Peregrine Semiconductor"; return true;
                    case 37: name = "Chameleon Systems"; return true;
                    case 38: name = "Aplus Flash Technology"; return true;
                    case 167: name = "MIPS Technologies"; return true;
                    case 168: name = "Chrysalis ITS"; return true;
                    case 41: name = "ADTEC Corporation"; return true;
                    case 42: name = "Kentron Technologies"; return true;
                    case 171: name = "Win Technologies"; return true;
                    case 44: name = "Tezzaron Semiconductor"; return true;
                    case 173: name = "Extreme Packet Devices"; return true;
                    case 174: name = "RF Micro Devices"; return true;
                    case 47: name = "Siemens AG"; return true;
                    case 176: name = "Sarnoff Corporation"; return true;
                    case 49: name = "Itautec SA"; return true;
                    case 50: name = "Radiata Inc"; return true;
                    case 179: name = "Benchmark Elect. (AVEX)"; return true;
                    case 52: name = "Legend"; return true;
                    case 181: name = "SpecTek Incorporated"; return true;
                    case 182: name = "Hi/fn"; return true;
                    case 55: name = "Enikia Incorporated"; return true;
                    case 56: name = "SwitchOn Networks"; return true;
                    case 185: name = "AANetcom Incorporated"; return true;
                    case 186: name = "Micro Memory Bank"; return true;
                    case 59: name = "ESS Technology"; return true;
                    case 188: name = "Virata Corporation"; return true;
                    case 61: name = "Excess Bandwidth"; return true;
                    case 62: name = "West Bay Semiconductor"; return true;
                    // This string is identical to the one stored for bank 5 code 196. A lookup
                    // that goes from a name back to a pair must expect more than one answer. The
                    // forward direction is unaffected, since each pair still yields one string.
                    case 191: name = "DSP Group"; return true;
                    case 64: name = "Newport Communications"; return true;
                    case 193: name = "Chip2Chip Incorporated"; return true;
                    case 194: name = "Phobos Corporation"; return true;
                    case 67: name = "Intellitech Corporation"; return true;
                    case 196: name = "Nordic VLSI ASA"; return true;
                    case 69: name = "Ishoni Networks"; return true;
                    case 70: name = "Silicon Spice"; return true;
                    case 199: name = "Alchemy Semiconductor"; return true;
                    case 200: name = "Agilent Technologies"; return true;
                    case 73: name = "Centillium Communications"; return true;
                    case 74: name = "W.L. Gore"; return true;
                    case 203: name = "HanBit Electronics"; return true;
                    case 76: name = "GlobeSpan"; return true;
                    case 205: name = "Element 14"; return true;
                    case 206: name = "Pycon"; return true;
                    case 79: name = "Saifun Semiconductors"; return true;
                    case 208: name = "Sibyte Incorporated"; return true;
                    case 81: name = "MetaLink Technologies"; return true;
                    case 82: name = "Feiya Technology"; return true;
                    case 211: name = "I & C Technology"; return true;
                    case 84: name = "Shikatronics"; return true;
                    case 213: name = "Elektrobit"; return true;
                    case 214: name = "Megic"; return true;
                    case 87: name = "Com-Tier"; return true;
                    case 88: name = "Malaysia Micro Solutions"; return true;
                    case 217: name = "Hyperchip"; return true;
                    case 218: name = "Gemstone Communications"; return true;
                    case 91: name = "Anadigm (Anadyne)"; return true;
                    case 220: name = "3ParData"; return true;
                    case 93: name = "Mellanox Technologies"; return true;
                    case 94: name = "Tenx Technologies"; return true;
                    case 223: name = "Helix AG"; return true;
                    case 224: name = "Domosys"; return true;
                    case 97: name = "Skyup Technology"; return true;
                    case 98: name = "HiNT Corporation"; return true;
                    case 227: name = "Chiaro"; return true;
                    case 100: name = "MDT Technologies GmbH"; return true;
                    case 229: name = "Exbit Technology A/S"; return true;
                    case 230: name = "Integrated Technology Express"; return true;
                    case 103: name = "AVED Memory"; return true;
                    case 104: name = "Legerity"; return true;
                    case 233: name = "Jasmine Networks"; return true;
                    case 234: name = "Caspian Networks"; return true;
                    case 107: name = "nCUBE"; return true;
                    case 236: name = "Silicon Access Networks"; return true;
                    case 109: name = "FDK Corporation"; return true;
                    case 110: name = "High Bandwidth Access"; return true;
                    case 239: name = "MultiLink Technology"; return true;
                    case 112: name = "BRECIS"; return true;
                    case 241: name = "World Wide Packets"; return true;
                    case 242: name = "APW"; return true;
                    case 115: name = "Chicory Systems"; return true;
                    case 244: name = "Xstream Logic"; return true;
                    case 117: name = "Fast-Chip"; return true;
                    case 118: name = "Zucotto Wireless"; return true;
                    case 247: name = "Realchip"; return true;
                    case 248: name = "Galaxy Power"; return true;
                    case 121: name = "eSilicon"; return true;
                    case 122: name = "Morphics Technology"; return true;
                    case 251: name = "Accelerant Networks"; return true;
                    case 124: name = "Silicon Wave"; return true;
                    case 253: name = "SandCraft"; return true;
                    case 254: name = "Elpida"; return true;
                }
                // Ends bank 3. Reaching this break means the code byte had no named section in
                // this bank. Control goes from here to the fallback and skips the remaining bank
                // sections entirely.
                break;
            // Bank 4 has the complete set of 126 named codes and 122 bare labels. Example: 41
            // (0b101001, three set bits) is named, and its partner 169 (0b10101001, four bits) is
            // bare.
            case 4:
                // Once this inner switch is entered, the bank is fixed. A code that has no named
                // section here returns false even if the same byte is named in another bank.
                // Trace: bank 4 with code 129 returns false, since 129 is in neither list of this
                // bank.
                switch (code)
                {
                    // Bare labels for bank 4. Code 45 (0b101101) has four set bits, so it belongs
                    // here. Code 173 adds the top bit, giving five, and is named further down.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Whatever value the caller's variable held before the call is replaced on
                        // this path too, because name is an out parameter. The fallback writes
                        // string.Empty after control leaves the outer switch.
                        break;
                    // First named section of bank 4; 1 has one set bit. Sections are listed by
                    // their low seven bits, so 131 follows 2 here exactly as in every other
                    // complete bank. That gives each low-seven-bit value the same position in
                    // every bank's list.
                    case 1: name = "Solectron"; return true;
                    case 2: name = "Optosys Technologies"; return true;
                    case 131: name = "Buffalo (Formerly Melco)"; return true;
                    case 4: name = "TriMedia Technologies"; return true;
                    case 133: name = "Cyan Technologies"; return true;
                    case 134: name = "Global Locate"; return true;
                    case 7: name = "Optillion"; return true;
                    case 8: name = "Terago Communications"; return true;
                    case 137: name = "Ikanos Communications"; return true;
                    case 138: name = "Princeton Technology"; return true;
                    case 11: name = "Nanya Technology"; return true;
                    case 140: name = "Elite Flash Storage"; return true;
                    case 13: name = "Mysticom"; return true;
                    case 14: name = "LightSand Communications"; return true;
                    case 143: name = "ATI Technologies"; return true;
                    case 16: name = "Agere Systems"; return true;
                    case 145: name = "NeoMagic"; return true;
                    case 146: name = "AuroraNetics"; return true;
                    case 19: name = "Golden Empire"; return true;
                    case 148: name = "Mushkin"; return true;
                    case 21: name = "Tioga Technologies"; return true;
                    case 22: name = "Netlist"; return true;
                    case 151: name = "TeraLogic"; return true;
                    case 152: name = "Cicada Semiconductor"; return true;
                    case 25: name = "Centon Electronics"; return true;
                    case 26: name = "Tyco Electronics"; return true;
                    case 155: name = "Magis Works"; return true;
                    case 28: name = "Zettacom"; return true;
                    case 157: name = "Cogency Semiconductor"; return true;
                    case 158: name = "Chipcon AS"; return true;
                    case 31: name = "Aspex Technology"; return true;
                    case 32: name = "F5 Networks"; return true;
                    case 161: name = "Programmable Silicon Solutions"; return true;
                    case 162: name = "ChipWrights"; return true;
                    case 35: name = "Acorn Networks"; return true;
                    case 164: name = "Quicklogic"; return true;
                    case 37: name = "Kingmax Semiconductor"; return true;
                    case 38: name = "BOPS"; return true;
                    case 167: name = "Flasys"; return true;
                    case 168: name = "BitBlitz Communications"; return true;
                    case 41: name = "eMemory Technology"; return true;
                    case 42: name = "Procket Networks"; return true;
                    case 171: name = "Purple Ray"; return true;
                    case 44: name = "Trebia Networks"; return true;
                    case 173: name = "Delta Electronics"; return true;
                    case 174: name = "Onex Communications"; return true;
                    case 47: name = "Ample Communications"; return true;
                    case 176: name = "Memory Experts Intl"; return true;
                    case 49: name = "Astute Networks"; return true;
                    case 50: name = "Azanda Network Devices"; return true;
                    case 179: name = "Dibcom"; return true;
                    case 52: name = "Tekmos"; return true;
                    case 181: name = "API NetWorks"; return true;
                    case 182: name = "Bay Microsystems"; return true;
                    case 55: name = "Firecron Ltd"; return true;
                    case 56: name = "Resonext Communications"; return true;
                    case 185: name = "Tachys Technologies"; return true;
                    case 186: name = "Equator Technology"; return true;
                    case 59: name = "Concept Computer"; return true;
                    case 188: name = "SILCOM"; return true;
                    case 61: name = "3Dlabs"; return true;
                    // This literal contains U+2019, a typographic right single quotation mark, not
                    // the ASCII apostrophe. An ordinal comparison against text typed with the
                    // ASCII apostrophe will not match. The string is returned exactly as written.
                    case 62: name = "c’t Magazine"; return true;
                    case 191: name = "Sanera Systems"; return true;
                    case 64: name = "Silicon Packets"; return true;
                    case 193: name = "Viasystems Group"; return true;
                    case 194: name = "Simtek"; return true;
                    case 67: name = "Semicon Devices Singapore"; return true;
                    case 196: name = "Satron Handelsges"; return true;
                    case 69: name = "Improv Systems"; return true;
                    case 70: name = "INDUSYS GmbH"; return true;
                    case 199: name = "Corrent"; return true;
                    case 200: name = "Infrant Technologies"; return true;
                    case 73: name = "Ritek Corp"; return true;
                    case 74: name = "empowerTel Networks"; return true;
                    case 203: name = "Hypertec"; return true;
                    case 76: name = "Cavium Networks"; return true;
                    case 205: name = "PLX Technology"; return true;
                    case 206: name = "Massana Design"; return true;
                    case 79: name = "Intrinsity"; return true;
                    case 208: name = "Valence Semiconductor"; return true;
                    case 81: name = "Terawave Communications"; return true;
                    case 82: name = "IceFyre Semiconductor"; return true;
                    case 211: name = "Primarion"; return true;
                    case 84: name = "Picochip Designs Ltd"; return true;
                    case 213: name = "Silverback Systems"; return true;
                    case 214: name = "Jade Star Technologies"; return true;
                    case 87: name = "Pijnenburg Securealink"; return true;
                    case 88: name = "takeMS - Ultron AG"; return true;
                    case 217: name = "Cambridge Silicon Radio"; return true;
                    case 218: name = "Swissbit"; return true;
                    case 91: name = "Nazomi Communications"; return true;
                    case 220: name = "eWave System"; return true;
                    case 93: name = "Rockwell Collins"; return true;
                    case 94: name = "Picocel Co Ltd (Paion)"; return true;
                    case 223: name = "Alphamosaic Ltd"; return true;
                    case 224: name = "Sandburst"; return true;
                    case 97: name = "SiCon Video"; return true;
                    case 98: name = "NanoAmp Solutions"; return true;
                    case 227: name = "Ericsson Technology"; return true;
                    case 100: name = "PrairieComm"; return true;
                    case 229: name = "Mitac International"; return true;
                    case 230: name = "Layer N Networks"; return true;
                    case 103: name = "MtekVision (Atsana)"; return true;
                    case 104: name = "Allegro Networks"; return true;
                    case 233: name = "Marvell Semiconductors"; return true;
                    case 234: name = "Netergy Microelectronic"; return true;
                    case 107: name = "NVIDIA"; return true;
                    case 236: name = "Internet Machines"; return true;
                    // Same string as bank 9 code 179. Two pairs lead to one name, so any reverse
                    // index from names to pairs has to hold several pairs per name.
                    case 109: name = "Memorysolution GmbH"; return true;
                    case 110: name = "Litchfield Communication"; return true;
                    case 239: name = "Accton Technology"; return true;
                    case 112: name = "Teradiant Networks"; return true;
                    // Same string as bank 5 code 16. Each entry is reached only with its own bank
                    // number, so neither affects the other's lookup.
                    case 241: name = "Scaleo Chip"; return true;
                    case 242: name = "Cortina Systems"; return true;
                    case 115: name = "RAM Components"; return true;
                    case 244: name = "Raqia Networks"; return true;
                    case 117: name = "ClearSpeed"; return true;
                    case 118: name = "Matsushita Battery"; return true;
                    case 247: name = "Xelerated"; return true;
                    case 248: name = "SimpleTech"; return true;
                    case 121: name = "Utron Technology"; return true;
                    case 122: name = "Astec International"; return true;
                    case 251: name = "AVM gmbH"; return true;
                    case 124: name = "Redux Communications"; return true;
                    case 253: name = "Dot Hill Systems"; return true;
                    case 254: name = "TeraChip"; return true;
                }
                // Ends bank 4 without a match; the next statement run is the fallback after the
                // outer switch.
                break;
            // Bank 5 has the complete layout again: 126 named codes and 122 bare labels. Example:
            // 98 (0b1100010, three bits) is named, and 226, with four bits, is bare.
            case 5:
                // Trace: bank 5 with code 176 (0b10110000, three bits) returns true with its
                // literal. Code 48 (0b110000, two bits) is bare and returns false. Code 127
                // appears in neither list and also returns false.
                switch (code)
                {
                    // Bare list of bank 5. Code 99 (0b1100011, four bits) sits here; its partner
                    // 227, with five bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Shared exit for bank 5's bare codes. It leads to the bank's closing
                        // break and then to the fallback, which returns false.
                        break;
                    // First named code of bank 5. Every name in the method is a constant literal
                    // and none is built at run time, so the set of possible outputs is exactly the
                    // strings written in these sections.
                    case 1: name = "T-RAM Incorporated"; return true;
                    case 2: name = "Innovics Wireless"; return true;
                    case 131: name = "Teknovus"; return true;
                    case 4: name = "KeyEye Communications"; return true;
                    case 133: name = "Runcom Technologies"; return true;
                    case 134: name = "RedSwitch"; return true;
                    case 7: name = "Dotcast"; return true;
                    case 8: name = "Silicon Mountain Memory"; return true;
                    case 137: name = "Signia Technologies"; return true;
                    case 138: name = "Pixim"; return true;
                    case 11: name = "Galazar Networks"; return true;
                    case 140: name = "White Electronic Designs"; return true;
                    case 13: name = "Patriot Scientific"; return true;
                    case 14: name = "Neoaxiom Corporation"; return true;
                    case 143: name = "3Y Power Technology"; return true;
                    // Same string as bank 4 code 241, so a name alone does not identify one pair.
                    case 16: name = "Scaleo Chip"; return true;
                    case 145: name = "Potentia Power Systems"; return true;
                    case 146: name = "C-guys Incorporated"; return true;
                    case 19: name = "Digital Communications Technology Inc"; return true;
                    case 148: name = "Silicon-Based Technology"; return true;
                    case 21: name = "Fulcrum Microsystems"; return true;
                    case 22: name = "Positivo Informatica Ltd"; return true;
                    case 151: name = "XIOtech Corporation"; return true;
                    case 152: name = "PortalPlayer"; return true;
                    case 25: name = "Zhiying Software"; return true;
                    case 26: name = "ParkerVision Inc"; return true;
                    case 155: name = "Phonex Broadband"; return true;
                    case 28: name = "Skyworks Solutions"; return true;
                    case 157: name = "Entropic Communications"; return true;
                    // Contains U+2019 instead of an ASCII apostrophe. When this name is written
                    // through Encoding.ASCII, that character becomes a question mark, and a search
                    // for the ASCII form does not find it.
                    case 158: name = "I’M Intelligent Memory Ltd"; return true;
                    case 31: name = "Zensys A/S"; return true;
                    case 32: name = "Legend Silicon Corp"; return true;
                    case 161: name = "Sci-worx GmbH"; return true;
                    case 162: name = "SMSC (Standard Microsystems)"; return true;
                    case 35: name = "Renesas Electronics"; return true;
                    case 164: name = "Raza Microelectronics"; return true;
                    case 37: name = "Phyworks"; return true;
                    case 38: name = "MediaTek"; return true;
                    case 167: name = "Non-cents Productions"; return true;
                    case 168: name = "US Modular"; return true;
                    case 41: name = "Wintegra Ltd"; return true;
                    case 42: name = "Mathstar"; return true;
                    case 171: name = "StarCore"; return true;
                    case 44: name = "Oplus Technologies"; return true;
                    case 173: name = "Mindspeed"; return true;
                    case 174: name = "Just Young Computer"; return true;
                    case 47: name = "Radia Communications"; return true;
                    case 176: name = "OCZ"; return true;
                    case 49: name = "Emuzed"; return true;
                    case 50: name = "LOGIC Devices"; return true;
                    case 179: name = "Inphi Corporation"; return true;
                    case 52: name = "Quake Technologies"; return true;
                    case 181: name = "Vixel"; return true;
                    case 182: name = "SolusTek"; return true;
                    case 55: name = "Kongsberg Maritime"; return true;
                    // Same string as bank 7 code 4; the two pairs are independent entries that
                    // happen to share text.
                    case 56: name = "Faraday Technology"; return true;
                    case 185: name = "Altium Ltd"; return true;
                    case 186: name = "Insyte"; return true;
                    case 59: name = "ARM Ltd"; return true;
                    case 188: name = "DigiVision"; return true;
                    case 61: name = "Vativ Technologies"; return true;
                    case 62: name = "Endicott Interconnect Technologies"; return true;
                    case 191: name = "Pericom"; return true;
                    case 64: name = "Bandspeed"; return true;
                    case 193: name = "LeWiz Communications"; return true;
                    case 194: name = "CPU Technology"; return true;
                    case 67: name = "Ramaxel Technology"; return true;
                    // Same string as bank 3 code 191. Changing one of them does not change the
                    // other, because each is its own literal.
                    case 196: name = "DSP Group"; return true;
                    case 69: name = "Axis Communications"; return true;
                    case 70: name = "Legacy Electronics"; return true;
                    case 199: name = "Chrontel"; return true;
                    case 200: name = "Powerchip Semiconductor"; return true;
                    case 73: name = "MobilEye Technologies"; return true;
                    case 74: name = "Excel Semiconductor"; return true;
                    case 203: name = "A-DATA Technology"; return true;
                    case 76: name = "VirtualDigm"; return true;
                    case 205: name = "G Skill Intl"; return true;
                    case 206: name = "Quanta Computer"; return true;
                    case 79: name = "Yield Microelectronics"; return true;
                    case 208: name = "Afa Technologies"; return true;
                    case 81: name = "KINGBOX Technology Co Ltd"; return true;
                    case 82: name = "Ceva"; return true;
                    case 211: name = "iStor Networks"; return true;
                    case 84: name = "Advance Modules"; return true;
                    case 213: name = "Microsoft"; return true;
                    case 214: name = "Open-Silicon"; return true;
                    case 87: name = "Goal Semiconductor"; return true;
                    case 88: name = "ARC International"; return true;
                    case 217: name = "Simmtec"; return true;
                    case 218: name = "Metanoia"; return true;
                    case 91: name = "Key Stream"; return true;
                    case 220: name = "Lowrance Electronics"; return true;
                    case 93: name = "Adimos"; return true;
                    case 94: name = "SiGe Semiconductor"; return true;
                    case 223: name = "Fodus Communications"; return true;
                    case 224: name = "Credence Systems Corp"; return true;
                    case 97: name = "Genesis Microchip Inc"; return true;
                    case 98: name = "Vihana Inc"; return true;
                    case 227: name = "WIS Technologies"; return true;
                    case 100: name = "GateChange Technologies"; return true;
                    case 229: name = "High Density Devices AS"; return true;
                    case 230: name = "Synopsys"; return true;
                    case 103: name = "Gigaram"; return true;
                    case 104: name = "Enigma Semiconductor Inc"; return true;
                    case 233: name = "Century Micro Inc"; return true;
                    case 234: name = "Icera Semiconductor"; return true;
                    case 107: name = "Mediaworks Integrated Systems"; return true;
                    // Also uses U+2019 rather than the ASCII apostrophe. An ordinal string.Equals
                    // treats the two characters as different, so this name differs from any ASCII
                    // spelling.
                    case 236: name = "O’Neil Product Development"; return true;
                    case 109: name = "Supreme Top Technology Ltd"; return true;
                    case 110: name = "MicroDisplay Corporation"; return true;
                    case 239: name = "Team Group Inc"; return true;
                    case 112: name = "Sinett Corporation"; return true;
                    case 241: name = "Toshiba Corporation"; return true;
                    case 242: name = "Tensilica"; return true;
                    case 115: name = "SiRF Technology"; return true;
                    case 244: name = "Bacoc Inc"; return true;
                    case 117: name = "SMaL Camera Technologies"; return true;
                    case 118: name = "Thomson SC"; return true;
                    case 247: name = "Airgo Networks"; return true;
                    case 248: name = "Wisair Ltd"; return true;
                    case 121: name = "SigmaTel"; return true;
                    case 122: name = "Arkados"; return true;
                    case 251: name = "Compete IT gmbH Co KG"; return true;
                    case 124: name = "Eudar Technology Inc"; return true;
                    // Same string as bank 6 code 50.
                    case 253: name = "Focus Enhancements"; return true;
                    case 254: name = "Xyratex"; return true;
                }
                // Ends bank 5; with no named match, control goes to the fallback.
                break;
            // Bank 6 keeps the complete layout of 126 named codes and 122 bare labels. Example:
            // 103 (0b1100111, five bits) is named, and 231, with six bits, is bare.
            case 6:
                // Trace: bank 6 with code 191 (0b10111111, seven bits) returns true. Code 63
                // (0b111111, six bits) is bare and returns false.
                switch (code)
                {
                    // Code 36 (0b100100, two bits) is bare here, and its partner 164 is named
                    // below. Like the other complete banks, this list starts at 3, because 129 and
                    // 130, the partners of 1 and 2, have no label.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // When a label matches, the switch runs that one section and no other
                        // label is examined. This exit therefore takes control past all the named
                        // sections below, straight to the bank's closing break.
                        break;
                    // Named codes of bank 6 begin. Each assignment comes directly before return
                    // true, so name and the result agree on every hit.
                    case 1: name = "Specular Networks"; return true;
                    case 2: name = "Patriot Memory (PDP Systems)"; return true;
                    case 131: name = "U-Chip Technology Corp"; return true;
                    case 4: name = "Silicon Optix"; return true;
                    case 133: name = "Greenfield Networks"; return true;
                    case 134: name = "CompuRAM GmbH"; return true;
                    case 7: name = "Stargen Inc"; return true;
                    case 8: name = "NetCell Corporation"; return true;
                    case 137: name = "Excalibrus Technologies Ltd"; return true;
                    case 138: name = "SCM Microsystems"; return true;
                    case 11: name = "Xsigo Systems Inc"; return true;
                    case 140: name = "CHIPS & Systems Inc"; return true;
                    case 13: name = "Tier 1 Multichip Solutions"; return true;
                    case 14: name = "CWRL Labs"; return true;
                    case 143: name = "Teradici"; return true;
                    case 16: name = "Gigaram Inc"; return true;
                    case 145: name = "g2 Microsystems"; return true;
                    case 146: name = "PowerFlash Semiconductor"; return true;
                    case 19: name = "P.A. Semi Inc"; return true;
                    case 148: name = "NovaTech Solutions S.A."; return true;
                    case 21: name = "c2 Microsystems Inc"; return true;
                    case 22: name = "Level5 Networks"; return true;
                    case 151: name = "COS Memory AG"; return true;
                    case 152: name = "Innovasic Semiconductor"; return true;
                    case 25: name = "02IC Co Ltd"; return true;
                    case 26: name = "Tabula Inc"; return true;
                    case 155: name = "Crucial Technology"; return true;
                    case 28: name = "Chelsio Communications"; return true;
                    case 157: name = "Solarflare Communications"; return true;
                    case 158: name = "Xambala Inc"; return true;
                    case 31: name = "EADS Astrium"; return true;
                    case 32: name = "Terra Semiconductor Inc"; return true;
                    case 161: name = "Imaging Works Inc"; return true;
                    case 162: name = "Astute Networks Inc"; return true;
                    case 35: name = "Tzero"; return true;
                    case 164: name = "Emulex"; return true;
                    case 37: name = "Power-One"; return true;
                    case 38: name = "Pulse~LINK Inc"; return true;
                    case 167: name = "Hon Hai Precision Industry"; return true;
                    case 168: name = "White Rock Networks Inc"; return true;
                    case 41: name = "Telegent Systems USA Inc"; return true;
                    case 42: name = "Atrua Technologies Inc"; return true;
                    // Same string as bank 2 code 121.
                    case 171: name = "Acbel Polytech Inc"; return true;
                    case 44: name = "eRide Inc"; return true;
                    case 173: name = "ULi Electronics Inc"; return true;
                    case 174: name = "Magnum Semiconductor Inc"; return true;
                    case 47: name = "neoOne Technology Inc"; return true;
                    case 176: name = "Connex Technology Inc"; return true;
                    case 49: name = "Stream Processors Inc"; return true;
                    // Same string as bank 5 code 253.
                    case 50: name = "Focus Enhancements"; return true;
                    case 179: name = "Telecis Wireless Inc"; return true;
                    case 52: name = "uNav Microelectronics"; return true;
                    case 181: name = "Tarari Inc"; return true;
                    case 182: name = "Ambric Inc"; return true;
                    case 55: name = "Newport Media Inc"; return true;
                    case 56: name = "VMTS"; return true;
                    case 185: name = "Enuclia Semiconductor Inc"; return true;
                    case 186: name = "Virtium Technology Inc"; return true;
                    case 59: name = "Solid State System Co Ltd"; return true;
                    case 188: name = "Kian Tech LLC"; return true;
                    case 61: name = "Artimi"; return true;
                    case 62: name = "Power Quotient International"; return true;
                    case 191: name = "Avago Technologies"; return true;
                    case 64: name = "ADTechnology"; return true;
                    case 193: name = "Sigma Designs"; return true;
                    case 194: name = "SiCortex Inc"; return true;
                    case 67: name = "Ventura Technology Group"; return true;
                    case 196: name = "eASIC"; return true;
                    case 69: name = "M.H.S. SAS"; return true;
                    case 70: name = "Micro Star International"; return true;
                    case 199: name = "Rapport Inc"; return true;
                    case 200: name = "Makway International"; return true;
                    case 73: name = "Broad Reach Engineering Co"; return true;
                    case 74: name = "Semiconductor Mfg Intl Corp"; return true;
                    case 203: name = "SiConnect"; return true;
                    case 76: name = "FCI USA Inc"; return true;
                    case 205: name = "Validity Sensors"; return true;
                    case 206: name = "Coney Technology Co Ltd"; return true;
                    case 79: name = "Spans Logic"; return true;
                    case 208: name = "Neterion Inc"; return true;
                    case 81: name = "Qimonda"; return true;
                    case 82: name = "New Japan Radio Co Ltd"; return true;
                    case 211: name = "Velogix"; return true;
                    case 84: name = "Montalvo Systems"; return true;
                    case 213: name = "iVivity Inc"; return true;
                    case 214: name = "Walton Chaintech"; return true;
                    case 87: name = "AENEON"; return true;
                    case 88: name = "Lorom Industrial Co Ltd"; return true;
                    case 217: name = "Radiospire Networks"; return true;
                    case 218: name = "Sensio Technologies Inc"; return true;
                    case 91: name = "Nethra Imaging"; return true;
                    case 220: name = "Hexon Technology Pte Ltd"; return true;
                    case 93: name = "CompuStocx (CSX)"; return true;
                    case 94: name = "Methode Electronics Inc"; return true;
                    case 223: name = "Connect One Ltd"; return true;
                    case 224: name = "Opulan Technologies"; return true;
                    case 97: name = "Septentrio NV"; return true;
                    case 98: name = "Goldenmars Technology Inc"; return true;
                    case 227: name = "Kreton Corporation"; return true;
                    case 100: name = "Cochlear Ltd"; return true;
                    case 229: name = "Altair Semiconductor"; return true;
                    case 230: name = "NetEffect Inc"; return true;
                    case 103: name = "Spansion Inc"; return true;
                    case 104: name = "Taiwan Semiconductor Mfg"; return true;
                    case 233: name = "Emphany Systems Inc"; return true;
                    case 234: name = "ApaceWave Technologies"; return true;
                    case 107: name = "Mobilygen Corporation"; return true;
                    case 236: name = "Tego"; return true;
                    case 109: name = "Cswitch Corporation"; return true;
                    case 110: name = "Haier (Beijing) IC Design Co"; return true;
                    case 239: name = "MetaRAM"; return true;
                    case 112: name = "Axel Electronics Co Ltd"; return true;
                    case 241: name = "Tilera Corporation"; return true;
                    case 242: name = "Aquantia"; return true;
                    case 115: name = "Vivace Semiconductor"; return true;
                    case 244: name = "Redpine Signals"; return true;
                    case 117: name = "Octalica"; return true;
                    case 118: name = "InterDigital Communications"; return true;
                    case 247: name = "Avant Technology"; return true;
                    case 248: name = "Asrock Inc"; return true;
                    case 121: name = "Availink"; return true;
                    case 122: name = "Quartics Inc"; return true;
                    case 251: name = "Element CXI"; return true;
                    case 124: name = "Innovaciones Microelectronicas"; return true;
                    case 253: name = "VeriSilicon Microelectronics"; return true;
                    case 254: name = "W5 Networks"; return true;
                }
                // Ends bank 6; a miss continues to the fallback.
                break;
            // Bank 7 departs from the complete layout, with 125 named codes and 119 bare labels.
            // Code 211 has no named section, and 209, 210 and 212 are not in the bare list. Bank 7
            // with any of 209, 210, 211 or 212 therefore matches nothing and returns false, the
            // same result as a bare code.
            case 7:
                // Trace: code 213 (0b11010101, five bits) is named and returns true. Code 211
                // (0b11010011, five bits) has no label and returns false.
                switch (code)
                {
                    // Bare list of bank 7. It holds no labels between 207 and 215, so 209, 210 or
                    // 212 could be given a name without first deleting a label here.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Bare exit for bank 7. Codes with no label here, such as 211, skip this
                        // statement and leave the inner switch directly, reaching the same closing
                        // break.
                        break;
                    // Named sections of bank 7 keep the low-seven-bit order used in the other
                    // banks. A gap in that sequence therefore marks a value with no entry in this
                    // bank.
                    case 1: name = "MOVEKING"; return true;
                    case 2: name = "Mavrix Technology Inc"; return true;
                    case 131: name = "CellGuide Ltd"; return true;
                    // Same string as bank 5 code 56.
                    case 4: name = "Faraday Technology"; return true;
                    case 133: name = "Diablo Technologies Inc"; return true;
                    case 134: name = "Jennic"; return true;
                    case 7: name = "Octasic"; return true;
                    case 8: name = "Molex Incorporated"; return true;
                    case 137: name = "3Leaf Networks"; return true;
                    case 138: name = "Bright Micron Technology"; return true;
                    case 11: name = "Netxen"; return true;
                    case 140: name = "NextWave Broadband Inc"; return true;
                    case 13: name = "DisplayLink"; return true;
                    case 14: name = "ZMOS Technology"; return true;
                    case 143: name = "Tec-Hill"; return true;
                    case 16: name = "Multigig Inc"; return true;
                    case 145: name = "Amimon"; return true;
                    case 146: name = "Euphonic Technologies Inc"; return true;
                    case 19: name = "BRN Phoenix"; return true;
                    case 148: name = "InSilica"; return true;
                    case 21: name = "Ember Corporation"; return true;
                    case 22: name = "Avexir Technologies Corporation"; return true;
                    case 151: name = "Echelon Corporation"; return true;
                    case 152: name = "Edgewater Computer Systems"; return true;
                    case 25: name = "XMOS Semiconductor Ltd"; return true;
                    case 26: name = "GENUSION Inc"; return true;
                    case 155: name = "Memory Corp NV"; return true;
                    case 28: name = "SiliconBlue Technologies"; return true;
                    case 157: name = "Rambus Inc"; return true;
                    case 158: name = "Andes Technology Corporation"; return true;
                    case 31: name = "Coronis Systems"; return true;
                    case 32: name = "Achronix Semiconductor"; return true;
                    case 161: name = "Siano Mobile Silicon Ltd"; return true;
                    case 162: name = "Semtech Corporation"; return true;
                    case 35: name = "Pixelworks Inc"; return true;
                    case 164: name = "Gaisler Research AB"; return true;
                    case 37: name = "Teranetics"; return true;
                    case 38: name = "Toppan Printing Co Ltd"; return true;
                    case 167: name = "Kingxcon"; return true;
                    case 168: name = "Silicon Integrated Systems"; return true;
                    case 41: name = "I-O Data Device Inc"; return true;
                    case 42: name = "NDS Americas Inc"; return true;
                    case 171: name = "Solomon Systech Limited"; return true;
                    case 44: name = "On Demand Microelectronics"; return true;
                    case 173: name = "Amicus Wireless Inc"; return true;
                    case 174: name = "SMARDTV SNC"; return true;
                    case 47: name = "Comsys Communication Ltd"; return true;
                    case 176: name = "Movidia Ltd"; return true;
                    case 49: name = "Javad GNSS Inc"; return true;
                    case 50: name = "Montage Technology Group"; return true;
                    case 179: name = "Trident Microsystems"; return true;
                    case 52: name = "Super Talent"; return true;
                    case 181: name = "Optichron Inc"; return true;
                    case 182: name = "Future Waves UK Ltd"; return true;
                    case 55: name = "SiBEAM Inc"; return true;
                    case 56: name = "InicoreInc"; return true;
                    case 185: name = "Virident Systems"; return true;
                    case 186: name = "M2000 Inc"; return true;
                    case 59: name = "ZeroG Wireless Inc"; return true;
                    case 188: name = "Gingle Technology Co Ltd"; return true;
                    case 61: name = "Space Micro Inc"; return true;
                    // Same string as bank 8 code 47.
                    case 62: name = "Wilocity"; return true;
                    case 191: name = "Novafora Inc"; return true;
                    case 64: name = "iKoa Corporation"; return true;
                    case 193: name = "ASint Technology"; return true;
                    case 194: name = "Ramtron"; return true;
                    case 67: name = "Plato Networks Inc"; return true;
                    case 196: name = "IPtronics AS"; return true;
                    case 69: name = "Infinite-Memories"; return true;
                    case 70: name = "Parade Technologies Inc"; return true;
                    case 199: name = "Dune Networks"; return true;
                    case 200: name = "GigaDevice Semiconductor"; return true;
                    case 73: name = "Modu Ltd"; return true;
                    case 74: name = "CEITEC"; return true;
                    case 203: name = "Northrop Grumman"; return true;
                    case 76: name = "XRONET Corporation"; return true;
                    case 205: name = "Sicon Semiconductor AB"; return true;
                    case 206: name = "Atla Electronics Co Ltd"; return true;
                    case 79: name = "TOPRAM Technology"; return true;
                    case 208: name = "Silego Technology Inc"; return true;
                    case 81: name = "Kinglife"; return true;
                    case 82: name = "Ability Industries Ltd"; return true;
                    // After 82 the list goes straight to 84. The slot for low value 83, whose
                    // odd-count partner is 211, holds nothing, which is why bank 7 code 211
                    // returns false.
                    case 84: name = "Augusta Technology Inc"; return true;
                    case 213: name = "Nantronics Semiconductors"; return true;
                    case 214: name = "Hilscher Gesellschaft"; return true;
                    case 87: name = "Quixant Ltd"; return true;
                    case 88: name = "Percello Ltd"; return true;
                    case 217: name = "NextIO Inc"; return true;
                    case 218: name = "Scanimetrics Inc"; return true;
                    case 91: name = "FS-Semi Company Ltd"; return true;
                    case 220: name = "Infinera Corporation"; return true;
                    case 93: name = "SandForce Inc"; return true;
                    case 94: name = "Lexar Media"; return true;
                    case 223: name = "Teradyne Inc"; return true;
                    case 224: name = "Memory Exchange Corp"; return true;
                    case 97: name = "Suzhou Smartek Electronics"; return true;
                    case 98: name = "Avantium Corporation"; return true;
                    case 227: name = "ATP Electronics Inc"; return true;
                    case 100: name = "Valens Semiconductor Ltd"; return true;
                    case 229: name = "Agate Logic Inc"; return true;
                    case 230: name = "Netronome"; return true;
                    case 103: name = "Zenverge Inc"; return true;
                    case 104: name = "N-trig Ltd"; return true;
                    case 233: name = "SanMax Technologies Inc"; return true;
                    case 234: name = "Contour Semiconductor Inc"; return true;
                    case 107: name = "TwinMOS"; return true;
                    case 236: name = "Silicon Systems Inc"; return true;
                    case 109: name = "V-Color Technology Inc"; return true;
                    case 110: name = "Certicom Corporation"; return true;
                    case 239: name = "JSC ICC Milandr"; return true;
                    case 112: name = "PhotoFast Global Inc"; return true;
                    case 241: name = "InnoDisk Corporation"; return true;
                    case 242: name = "Muscle Power"; return true;
                    case 115: name = "Energy Micro"; return true;
                    case 244: name = "Innofidei"; return true;
                    case 117: name = "CopperGate Communications"; return true;
                    case 118: name = "Holtek Semiconductor Inc"; return true;
                    case 247: name = "Myson Century Inc"; return true;
                    case 248: name = "FIDELIX"; return true;
                    case 121: name = "Red Digital Cinema"; return true;
                    case 122: name = "Densbits Technology"; return true;
                    case 251: name = "Zempro"; return true;
                    case 124: name = "MoSys"; return true;
                    case 253: name = "Provigent"; return true;
                    case 254: name = "Triad Semiconductor Inc"; return true;
                }
                // Ends bank 7; unnamed codes of this bank continue from here to the fallback.
                break;
            // Bank 8 has 125 named codes and 120 bare labels. Code 233 has no named section, and
            // 231 and 232 are absent from the bare list. Bank 8 with 231, 232 or 233 therefore
            // returns false with an empty name.
            case 8:
                // Trace: code 234 (0b11101010, five bits) returns true. Code 233 (0b11101001, five
                // bits) matches nothing and returns false. Code 106 (0b1101010, four bits) is bare
                // and returns false.
                switch (code)
                {
                    // Bare list of bank 8. It jumps from 228 to 235, so 231 and 232 are free for
                    // new labels.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Code 80 (0b1010000, two bits) ends here and returns false; its partner
                        // 208, with three bits, is named below.
                        break;
                    // A hit returns from inside the inner switch, so the closing break of this
                    // bank and the fallback run only on a miss.
                    case 1: name = "Siklu Communication Ltd"; return true;
                    case 2: name = "A Force Manufacturing Ltd"; return true;
                    case 131: name = "Strontium"; return true;
                    case 4: name = "ALi Corp (Abilis Systems)"; return true;
                    case 133: name = "Siglead Inc"; return true;
                    case 134: name = "Ubicom Inc"; return true;
                    case 7: name = "Unifosa Corporation"; return true;
                    case 8: name = "Stretch Inc"; return true;
                    case 137: name = "Lantiq Deutschland GmbH"; return true;
                    case 138: name = "Visipro."; return true;
                    case 11: name = "EKMemory"; return true;
                    case 140: name = "Microelectronics Institute ZTE"; return true;
                    case 13: name = "u-blox AG"; return true;
                    case 14: name = "Carry Technology Co Ltd"; return true;
                    case 143: name = "Nokia"; return true;
                    case 16: name = "King Tiger Technology"; return true;
                    case 145: name = "Sierra Wireless"; return true;
                    case 146: name = "HT Micron"; return true;
                    case 19: name = "Albatron Technology Co Ltd"; return true;
                    case 148: name = "Leica Geosystems AG"; return true;
                    case 21: name = "BroadLight"; return true;
                    case 22: name = "AEXEA"; return true;
                    case 151: name = "ClariPhy Communications Inc"; return true;
                    case 152: name = "Green Plug"; return true;
                    case 25: name = "Design Art Networks"; return true;
                    case 26: name = "Mach Xtreme Technology Ltd"; return true;
                    case 155: name = "ATO Solutions Co Ltd"; return true;
                    case 28: name = "Ramsta"; return true;
                    case 157: name = "Greenliant Systems Ltd"; return true;
                    case 158: name = "Teikon"; return true;
                    case 31: name = "Antec Hadron"; return true;
                    case 32: name = "NavCom Technology Inc"; return true;
                    case 161: name = "Shanghai Fudan Microelectronics"; return true;
                    case 162: name = "Calxeda Inc"; return true;
                    case 35: name = "JSC EDC Electronics"; return true;
                    case 164: name = "Kandit Technology Co Ltd"; return true;
                    case 37: name = "Ramos Technology"; return true;
                    case 38: name = "Goldenmars Technology"; return true;
                    case 167: name = "XeL Technology Inc"; return true;
                    case 168: name = "Newzone Corporation"; return true;
                    case 41: name = "ShenZhen MercyPower Tech"; return true;
                    case 42: name = "Nanjing Yihuo Technology"; return true;
                    case 171: name = "Nethra Imaging Inc"; return true;
                    case 44: name = "SiTel Semiconductor BV"; return true;
                    case 173: name = "SolidGear Corporation"; return true;
                    case 174: name = "Topower Computer Ind Co Ltd"; return true;
                    // Same string as bank 7 code 62.
                    case 47: name = "Wilocity"; return true;
                    case 176: name = "Profichip GmbH"; return true;
                    case 49: name = "Gerad Technologies"; return true;
                    case 50: name = "Ritek Corporation"; return true;
                    case 179: name = "Gomos Technology Limited"; return true;
                    case 52: name = "Memoright Corporation"; return true;
                    case 181: name = "D-Broad Inc"; return true;
                    case 182: name = "HiSilicon Technologies"; return true;
                    case 55: name = "Syndiant Inc."; return true;
                    case 56: name = "Enverv Inc"; return true;
                    case 185: name = "Cognex"; return true;
                    case 186: name = "Xinnova Technology Inc"; return true;
                    case 59: name = "Ultron AG"; return true;
                    case 188: name = "Concord Idea Corporation"; return true;
                    case 61: name = "AIM Corporation"; return true;
                    case 62: name = "Lifetime Memory Products"; return true;
                    case 191: name = "Ramsway"; return true;
                    case 64: name = "Recore Systems B.V."; return true;
                    case 193: name = "Haotian Jinshibo Science Tech"; return true;
                    case 194: name = "Being Advanced Memory"; return true;
                    case 67: name = "Adesto Technologies"; return true;
                    case 196: name = "Giantec Semiconductor Inc"; return true;
                    case 69: name = "HMD Electronics AG"; return true;
                    case 70: name = "Gloway International (HK)"; return true;
                    case 199: name = "Kingcore"; return true;
                    case 200: name = "Anucell Technology Holding"; return true;
                    case 73: name = "Accord Software & Systems Pvt. Ltd"; return true;
                    case 74: name = "Active-Semi Inc"; return true;
                    case 203: name = "Denso Corporation"; return true;
                    case 76: name = "TLSI Inc"; return true;
                    case 205: name = "Qidan"; return true;
                    case 206: name = "Mustang"; return true;
                    case 79: name = "Orca Systems"; return true;
                    case 208: name = "Passif Semiconductor"; return true;
                    case 81: name = "GigaDevice Semiconductor (Beijing)"; return true;
                    case 82: name = "Memphis Electronic"; return true;
                    case 211: name = "Beckhoff Automation GmbH"; return true;
                    case 84: name = "Harmony Semiconductor Corp"; return true;
                    case 213: name = "Air Computers SRL"; return true;
                    case 214: name = "TMT Memory"; return true;
                    // Same string as bank 11 code 244.
                    case 87: name = "Eorex Corporation"; return true;
                    case 88: name = "Xingtera"; return true;
                    case 217: name = "Netsol"; return true;
                    case 218: name = "Bestdon Technology Co Ltd"; return true;
                    case 91: name = "Baysand Inc"; return true;
                    case 220: name = "Uroad Technology Co Ltd"; return true;
                    case 93: name = "Wilk Elektronik S.A."; return true;
                    case 94: name = "AAI"; return true;
                    case 223: name = "Harman"; return true;
                    case 224: name = "Berg Microelectronics Inc"; return true;
                    case 97: name = "ASSIA Inc"; return true;
                    case 98: name = "Visiontek Products LLC"; return true;
                    case 227: name = "OCMEMORY"; return true;
                    case 100: name = "Welink Solution Inc"; return true;
                    case 229: name = "Shark Gaming"; return true;
                    case 230: name = "Avalanche Technology"; return true;
                    case 103: name = "R&D Center ELVEES OJSC"; return true;
                    case 104: name = "KingboMars Technology Co Ltd"; return true;
                    // After 103 and 104 the order continues with 234. Low value 105, whose
                    // odd-count partner is 233, has no entry, which is why bank 8 code 233 returns
                    // false.
                    case 234: name = "Transcend Technology Co Ltd"; return true;
                    case 107: name = "Everspin Technologies"; return true;
                    case 236: name = "Hon-Hai Precision"; return true;
                    case 109: name = "Smart Storage Systems"; return true;
                    case 110: name = "Toumaz Group"; return true;
                    case 239: name = "Zentel Electronics Corporation"; return true;
                    case 112: name = "Panram International Corporation"; return true;
                    case 241: name = "Silicon Space Technology"; return true;
                    case 242: name = "LITE-ON IT Corporation"; return true;
                    case 115: name = "Inuitive"; return true;
                    case 244: name = "HMicro"; return true;
                    case 117: name = "BittWare Inc"; return true;
                    case 118: name = "GLOBALFOUNDRIES"; return true;
                    case 247: name = "ACPI Digital Co Ltd"; return true;
                    case 248: name = "Annapurna Labs"; return true;
                    case 121: name = "AcSiP Technology Corporation"; return true;
                    case 122: name = "Idea! Electronic Systems"; return true;
                    case 251: name = "Gowe Technology Co Ltd"; return true;
                    case 124: name = "Hermes Testing Solutions Inc"; return true;
                    case 253: name = "Positivo BGH"; return true;
                    case 254: name = "Intelligence Silicon Technology"; return true;
                }
                // Ends bank 8; a miss continues to the fallback.
                break;
            // Bank 9's inner switch has no bare labels at all, only 124 named sections. Results
            // are the same as with a bare list: every code without a named section leaves the
            // switch and returns false. Codes 109 and 206 have no section here, so bank 9 with
            // either returns false.
            case 9:
                // Trace: code 137 (0b10001001) is named and returns true. Code 9 has no label in
                // this bank and returns false, the same result that the bare label for 9 gives in
                // bank 1.
                switch (code)
                {
                    // With no bare list, a new name for any value that has no label here needs
                    // only one new section; there is no label elsewhere in this switch to delete
                    // first.
                    case 1: name = "3D PLUS"; return true;
                    case 2: name = "Diehl Aerospace"; return true;
                    // Same string as bank 1 code 131.
                    case 131: name = "Fairchild"; return true;
                    case 4: name = "Mercury Systems"; return true;
                    case 133: name = "Sonics Inc"; return true;
                    case 134: name = "Emerson Automation Solutions"; return true;
                    case 7: name = "Shenzhen Jinge Information Co Ltd"; return true;
                    case 8: name = "SCWW"; return true;
                    case 137: name = "Silicon Motion Inc"; return true;
                    case 138: name = "Anurag"; return true;
                    case 11: name = "King Kong"; return true;
                    case 140: name = "FROM30 Co Ltd"; return true;
                    case 13: name = "Gowin Semiconductor Corp"; return true;
                    case 14: name = "Fremont Micro Devices Ltd"; return true;
                    case 143: name = "Ericsson Modems"; return true;
                    case 16: name = "Exelis"; return true;
                    case 145: name = "Satixfy Ltd"; return true;
                    case 146: name = "Galaxy Microsystems Ltd"; return true;
                    case 19: name = "Gloway International Co Ltd"; return true;
                    case 148: name = "Lab"; return true;
                    case 21: name = "Smart Energy Instruments"; return true;
                    case 22: name = "Approved Memory Corporation"; return true;
                    case 151: name = "Axell Corporation"; return true;
                    case 152: name = "Essencore Limited"; return true;
                    case 25: name = "Phytium"; return true;
                    case 26: name = "UniIC Semiconductors Co Ltd"; return true;
                    case 155: name = "Ambiq Micro"; return true;
                    case 28: name = "eveRAM Technology Inc"; return true;
                    case 157: name = "Infomax"; return true;
                    case 158: name = "Butterfly Network Inc"; return true;
                    case 31: name = "Shenzhen City Gcai Electronics"; return true;
                    case 32: name = "Stack Devices Corporation"; return true;
                    case 161: name = "ADK Media Group"; return true;
                    case 162: name = "TSP Global Co Ltd"; return true;
                    case 35: name = "HighX"; return true;
                    case 164: name = "Shenzhen Elicks Technology"; return true;
                    case 37: name = "XinKai/Silicon Kaiser"; return true;
                    case 38: name = "Google Inc"; return true;
                    case 167: name = "Dasima International Development"; return true;
                    case 168: name = "Leahkinn Technology Limited"; return true;
                    case 41: name = "HIMA Paul Hildebrandt GmbH Co KG"; return true;
                    case 42: name = "Keysight Technologies"; return true;
                    case 171: name = "Techcomp International (Fastable)"; return true;
                    case 44: name = "Ancore Technology Corporation"; return true;
                    case 173: name = "Nuvoton"; return true;
                    case 174: name = "Korea Uhbele International Group Ltd"; return true;
                    case 47: name = "Ikegami Tsushinki Co Ltd"; return true;
                    case 176: name = "RelChip Inc"; return true;
                    case 49: name = "Baikal Electronics"; return true;
                    case 50: name = "Nemostech Inc"; return true;
                    // Same string as bank 4 code 109.
                    case 179: name = "Memorysolution GmbH"; return true;
                    case 52: name = "Silicon Integrated Systems Corporation"; return true;
                    case 181: name = "Xiede"; return true;
                    case 182: name = "BRC"; return true;
                    case 55: name = "Flash Chi"; return true;
                    case 56: name = "Jone"; return true;
                    case 185: name = "GCT Semiconductor Inc"; return true;
                    case 186: name = "Hong Kong Zetta Device Technology"; return true;
                    case 59: name = "Unimemory Technology(s) Pte Ltd"; return true;
                    case 188: name = "Cuso"; return true;
                    case 61: name = "Kuso"; return true;
                    case 62: name = "Uniquify Inc"; return true;
                    case 191: name = "Skymedi Corporation"; return true;
                    case 64: name = "Core Chance Co Ltd"; return true;
                    case 193: name = "Tekism Co Ltd"; return true;
                    case 194: name = "Seagate Technology PLC"; return true;
                    case 67: name = "Hong Kong Gaia Group Co Limited"; return true;
                    case 196: name = "Gigacom Semiconductor LLC"; return true;
                    case 69: name = "V2 Technologies"; return true;
                    case 70: name = "TLi"; return true;
                    case 199: name = "Neotion"; return true;
                    case 200: name = "Lenovo"; return true;
                    case 73: name = "Shenzhen Zhongteng Electronic Corp Ltd"; return true;
                    case 74: name = "Compound Photonics"; return true;
                    case 203: name = "in2H2 inc"; return true;
                    case 76: name = "Shenzhen Pango Microsystems Co Ltd"; return true;
                    case 205: name = "Vasekey"; return true;
                    // The entry for 205 is followed directly by 79. Low value 78, whose odd-count
                    // partner is 206, has no section, so bank 9 code 206 returns false.
                    case 79: name = "Eyenix Co Ltd"; return true;
                    case 208: name = "Heoriady"; return true;
                    case 81: name = "Accelerated Memory Production Inc"; return true;
                    case 82: name = "INVECAS Inc"; return true;
                    case 211: name = "AP Memory"; return true;
                    case 84: name = "Douqi Technology"; return true;
                    case 213: name = "Etron Technology Inc"; return true;
                    case 214: name = "Indie Semiconductor"; return true;
                    case 87: name = "Socionext Inc"; return true;
                    case 88: name = "HGST"; return true;
                    case 217: name = "EVGA"; return true;
                    case 218: name = "Audience Inc"; return true;
                    case 91: name = "EpicGear"; return true;
                    case 220: name = "Vitesse Enterprise Co"; return true;
                    case 93: name = "Foxtronn International Corporation"; return true;
                    case 94: name = "Bretelon Inc"; return true;
                    case 223: name = "Graphcore"; return true;
                    case 224: name = "Eoplex Inc"; return true;
                    case 97: name = "MaxLinear Inc"; return true;
                    case 98: name = "ETA Devices"; return true;
                    case 227: name = "LOKI"; return true;
                    case 100: name = "IMS Electronics Co Ltd"; return true;
                    case 229: name = "Dosilicon Co Ltd"; return true;
                    case 230: name = "Dolphin Integration"; return true;
                    case 103: name = "Shenzhen Mic Electronics Technolog"; return true;
                    case 104: name = "Boya Microelectronics Inc"; return true;
                    case 233: name = "Geniachip (Roche)"; return true;
                    case 234: name = "Axign"; return true;
                    case 107: name = "Kingred Electronic Technology Ltd"; return true;
                    case 236: name = "Chao Yue Zhuo Computer Business Dept."; return true;
                    // 107 and 236 come before this line and 110 comes here. Low value 109 has no
                    // entry, so bank 9 code 109 returns false.
                    case 110: name = "Crocus Technology Inc"; return true;
                    case 239: name = "Creative Chips GmbH"; return true;
                    case 112: name = "GE Aviation Systems LLC."; return true;
                    case 241: name = "Asgard"; return true;
                    case 242: name = "Good Wealth Technology Ltd"; return true;
                    case 115: name = "TriCor Technologies"; return true;
                    case 244: name = "Nova-Systems GmbH"; return true;
                    case 117: name = "JUHOR"; return true;
                    case 118: name = "Zhuhai Douke Commerce Co Ltd"; return true;
                    case 247: name = "DSL Memory"; return true;
                    case 248: name = "Anvo-Systems Dresden GmbH"; return true;
                    case 121: name = "Realtek"; return true;
                    case 122: name = "AltoBeam"; return true;
                    case 251: name = "Wave Computing"; return true;
                    case 124: name = "Beijing TrustNet Technology Co Ltd"; return true;
                    case 253: name = "Innovium Inc"; return true;
                    case 254: name = "Starsway Technology Limited"; return true;
                }
                // Ends bank 9. Because this bank has no bare list, every miss arrives here
                // straight from the end of the inner switch.
                break;
            // Bank 10 has 125 named codes and 120 bare labels. Codes 29 and 30 are not in the bare
            // list and 31 has no named section, so bank 10 with 29, 30 or 31 returns false.
            case 10:
                // Trace: code 32 (0b100000, one bit) returns true. Code 31 (0b11111, five bits)
                // matches nothing and returns false. Code 27 (0b11011, four bits) is bare and
                // returns false.
                switch (code)
                {
                    // Bare list for bank 10. It goes from 27 straight to 33, so 29 and 30 have no
                    // labels here.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Code 46 (0b101110, four bits) ends here and returns false; its partner
                        // 174, with five bits, is named below.
                        break;
                    // First named section of bank 10. The named sections keep the same
                    // low-seven-bit order as in the other banks, so a value with no entry shows up
                    // as a gap in that sequence.
                    case 1: name = "Weltronics Co LTD"; return true;
                    case 2: name = "VMware Inc"; return true;
                    case 131: name = "Hewlett Packard Enterprise"; return true;
                    case 4: name = "INTENSO"; return true;
                    case 133: name = "Puya Semiconductor"; return true;
                    case 134: name = "MEMORFI"; return true;
                    case 7: name = "MSC Technologies GmbH"; return true;
                    case 8: name = "Txrui"; return true;
                    case 137: name = "SiFive Inc"; return true;
                    case 138: name = "Spreadtrum Communications"; return true;
                    case 11: name = "XTX Technology Limited"; return true;
                    case 140: name = "UMAX Technology"; return true;
                    case 13: name = "Shenzhen Yong Sheng Technology"; return true;
                    case 14: name = "SNOAMOO (Shenzhen Kai Zhuo Yue)"; return true;
                    case 143: name = "Daten Tecnologia LTDA"; return true;
                    case 16: name = "Shenzhen XinRuiYan Electronics"; return true;
                    case 145: name = "Eta Compute"; return true;
                    case 146: name = "Energous"; return true;
                    case 19: name = "Raspberry Pi Trading Ltd"; return true;
                    case 148: name = "Shenzhen Chixingzhe Tech Co Ltd"; return true;
                    case 21: name = "Silicon Mobility"; return true;
                    case 22: name = "IQ-Analog Corporation"; return true;
                    case 151: name = "Uhnder Inc"; return true;
                    case 152: name = "Impinj"; return true;
                    case 25: name = "DEPO Computers"; return true;
                    case 26: name = "Nespeed Sysems"; return true;
                    case 155: name = "Yangtze Memory Technologies Co Ltd"; return true;
                    case 28: name = "MemxPro Inc"; return true;
                    case 157: name = "Tammuz Co Ltd"; return true;
                    case 158: name = "Allwinner Technology"; return true;
                    // The sequence goes from low value 28 and its neighbours 157 and 158 to 32
                    // here. Low value 31 has no section, and 29 and 30 are unlabeled in this bank,
                    // so all three leave through the same path as any miss.
                    case 32: name = "XMC"; return true;
                    case 161: name = "Teclast"; return true;
                    case 162: name = "Maxsun"; return true;
                    case 35: name = "Haiguang Integrated Circuit Design"; return true;
                    case 164: name = "RamCENTER Technology"; return true;
                    case 37: name = "Phison Electronics Corporation"; return true;
                    case 38: name = "Guizhou Huaxintong Semi-Conductor"; return true;
                    case 167: name = "Network Intelligence"; return true;
                    case 168: name = "Continental Technology (Holdings)"; return true;
                    case 41: name = "Guangzhou Huayan Suning Electronic"; return true;
                    case 42: name = "Guangzhou Zhouji Electronic Co Ltd"; return true;
                    case 171: name = "Shenzhen Giant Hui Kang Tech Co Ltd"; return true;
                    case 44: name = "Shenzhen Yilong Innovative Co Ltd"; return true;
                    case 173: name = "Neo Forza"; return true;
                    case 174: name = "Lyontek Inc"; return true;
                    case 47: name = "Shanghai Kuxin Microelectronics Ltd"; return true;
                    case 176: name = "Shenzhen Larix Technology Co Ltd"; return true;
                    case 49: name = "Qbit Semiconductor Ltd"; return true;
                    case 50: name = "Insignis Technology Corporation"; return true;
                    case 179: name = "Lanson Memory Co Ltd"; return true;
                    case 52: name = "Shenzhen Superway Electronics Co Ltd"; return true;
                    case 181: name = "Canaan-Creative Co Ltd"; return true;
                    case 182: name = "Black Diamond Memory"; return true;
                    case 55: name = "Shenzhen City Parker Baking Electronics"; return true;
                    case 56: name = "Shenzhen Baihong Technology Co Ltd"; return true;
                    case 185: name = "GEO Semiconductors"; return true;
                    case 186: name = "OCPC"; return true;
                    case 59: name = "Artery Technology Co Ltd"; return true;
                    case 188: name = "Jinyu"; return true;
                    case 61: name = "ShenzhenYing Chi Technology Development"; return true;
                    case 62: name = "Shenzhen Pengcheng Xin Technology"; return true;
                    case 191: name = "Pegasus Semiconductor (Shanghai) Co"; return true;
                    case 64: name = "Mythic Inc"; return true;
                    case 193: name = "Elmos Semiconductor AG"; return true;
                    case 194: name = "Kllisre"; return true;
                    case 67: name = "Shenzhen Winconway Technology"; return true;
                    case 196: name = "Shenzhen Xingmem Technology Corp"; return true;
                    case 69: name = "Gold Key Technology Co Ltd"; return true;
                    case 70: name = "Habana Labs Ltd"; return true;
                    case 199: name = "Hoodisk Electronics Co Ltd"; return true;
                    case 200: name = "SemsoTai (SZ) Technology Co Ltd"; return true;
                    case 73: name = "OM Nanotech Pvt. Ltd"; return true;
                    case 74: name = "Shenzhen Zhifeng Weiye Technology"; return true;
                    case 203: name = "Xinshirui (Shenzhen) Electronics Co"; return true;
                    case 76: name = "Guangzhou Zhong Hao Tian Electronic"; return true;
                    // Same string as bank 11 code 214.
                    case 205: name = "Shenzhen Longsys Electronics Co Ltd"; return true;
                    case 206: name = "Deciso B.V."; return true;
                    case 79: name = "Puya Semiconductor (Shenzhen)"; return true;
                    case 208: name = "Shenzhen Veineda Technology Co Ltd"; return true;
                    case 81: name = "Antec Memory"; return true;
                    case 82: name = "Cortus SAS"; return true;
                    case 211: name = "Dust Leopard"; return true;
                    case 84: name = "MyWo AS"; return true;
                    case 213: name = "J&A Information Inc"; return true;
                    case 214: name = "Shenzhen JIEPEI Technology Co Ltd"; return true;
                    case 87: name = "Heidelberg University"; return true;
                    case 88: name = "Flexxon PTE Ltd"; return true;
                    case 217: name = "Wiliot"; return true;
                    case 218: name = "Raysun Electronics International Ltd"; return true;
                    case 91: name = "Aquarius Production Company LLC"; return true;
                    case 220: name = "MACNICA DHW LTDA"; return true;
                    case 93: name = "Intelimem"; return true;
                    case 94: name = "Zbit Semiconductor Inc"; return true;
                    case 223: name = "Shenzhen Technology Co Ltd"; return true;
                    case 224: name = "Signalchip"; return true;
                    case 97: name = "Shenzen Recadata Storage Technology"; return true;
                    case 98: name = "Hyundai Technology"; return true;
                    case 227: name = "Shanghai Fudi Investment Development"; return true;
                    case 100: name = "Aixi Technology"; return true;
                    case 229: name = "Tecon MT"; return true;
                    case 230: name = "Onda Electric Co Ltd"; return true;
                    case 103: name = "Jinshen"; return true;
                    case 104: name = "Kimtigo Semiconductor (HK) Limited"; return true;
                    case 233: name = "IIT Madras"; return true;
                    case 234: name = "Shenshan (Shenzhen) Electronic"; return true;
                    case 107: name = "Hefei Core Storage Electronic Limited"; return true;
                    case 236: name = "Colorful Technology Ltd"; return true;
                    case 109: name = "Visenta (Xiamen) Technology Co Ltd"; return true;
                    case 110: name = "Roa Logic BV"; return true;
                    case 239: name = "NSITEXE Inc"; return true;
                    case 112: name = "Hong Kong Hyunion Electronics"; return true;
                    case 241: name = "ASK Technology Group Limited"; return true;
                    case 242: name = "GIGA-BYTE Technology Co Ltd"; return true;
                    case 115: name = "Terabyte Co Ltd"; return true;
                    case 244: name = "Hyundai Inc"; return true;
                    case 117: name = "EXCELERAM"; return true;
                    case 118: name = "PsiKick"; return true;
                    case 247: name = "Netac Technology Co Ltd"; return true;
                    case 248: name = "PCCOOLER"; return true;
                    case 121: name = "Jiangsu Huacun Electronic Technology"; return true;
                    case 122: name = "Shenzhen Micro Innovation Industry"; return true;
                    case 251: name = "Beijing Tongfang Microelectronics Co"; return true;
                    case 124: name = "XZN Storage Technology"; return true;
                    case 253: name = "ChipCraft Sp. z.o.o."; return true;
                    case 254: name = "ALLFLASH Technology Limited"; return true;
                }
                // Ends bank 10; a miss continues to the fallback.
                break;
            // Like bank 9, bank 11 has no bare labels: it has 124 named sections, and the other
            // 132 byte values have no label. Codes 37 and 146 have no section here, so bank 11
            // with either returns false, together with every value that other banks list as bare.
            case 11:
                // Trace: code 145 (0b10010001) is named and returns true. Code 146 (0b10010010,
                // three bits) has no label and returns false, although 146 is named in most of the
                // complete banks.
                switch (code)
                {
                    case 1: name = "Foerd Technology Co Ltd"; return true;
                    case 2: name = "KingSpec"; return true;
                    case 131: name = "Codasip GmbH"; return true;
                    case 4: name = "SL Link Co Ltd"; return true;
                    case 133: name = "Shenzhen Kefu Technology Co Limited"; return true;
                    case 134: name = "Shenzhen ZST Electronics Technology"; return true;
                    case 7: name = "Kyokuto Electronic Inc"; return true;
                    case 8: name = "Warrior Technology"; return true;
                    case 137: name = "TRINAMIC Motion Control GmbH & Co"; return true;
                    case 138: name = "PixelDisplay Inc"; return true;
                    case 11: name = "Shenzhen Futian District Bo Yueda Elec"; return true;
                    case 140: name = "Richtek Power"; return true;
                    case 13: name = "Shenzhen LianTeng Electronics Co Ltd"; return true;
                    case 14: name = "AITC Memory"; return true;
                    case 143: name = "UNIC Memory Technology Co Ltd"; return true;
                    case 16: name = "Shenzhen Huafeng Science Technology"; return true;
                    case 145: name = "CXMT"; return true;
                    // 145 is followed directly by 19, with no entry for 146 in between, so the
                    // slot for low value 18 is empty in this bank.
                    case 19: name = "SambaNova Systems"; return true;
                    case 148: name = "V-GEN"; return true;
                    case 21: name = "Jump Trading"; return true;
                    case 22: name = "Ampere Computing"; return true;
                    case 151: name = "Shenzhen Zhongshi Technology Co Ltd"; return true;
                    case 152: name = "Shenzhen Zhongtian Bozhong Technology"; return true;
                    case 25: name = "Tri-Tech International"; return true;
                    case 26: name = "Silicon Intergrated Systems Corporation"; return true;
                    case 155: name = "Shenzhen HongDingChen Information"; return true;
                    case 28: name = "Plexton Holdings Limited"; return true;
                    case 157: name = "AMS (Jiangsu Advanced Memory Semi)"; return true;
                    case 158: name = "Wuhan Jing Tian Interconnected Tech Co"; return true;
                    case 31: name = "Axia Memory Technology"; return true;
                    case 32: name = "Chipset Technology Holding Limited"; return true;
                    case 161: name = "Shenzhen Xinshida Technology Co Ltd"; return true;
                    case 162: name = "Shenzhen Chuangshifeida Technology"; return true;
                    case 35: name = "Guangzhou MiaoYuanJi Technology"; return true;
                    case 164: name = "ADVAN Inc"; return true;
                    // 35 and 164 come before this line. Low value 37 has no section, so bank 11
                    // code 37 returns false.
                    case 38: name = "Guangzhou Guang Xie Cheng Trading"; return true;
                    case 167: name = "StarRam International Co Ltd"; return true;
                    case 168: name = "Shen Zhen XinShenHua Tech Co Ltd"; return true;
                    case 41: name = "UltraMemory Inc"; return true;
                    case 42: name = "New Coastline Global Tech Industry Co"; return true;
                    case 171: name = "Sinker"; return true;
                    case 44: name = "Diamond"; return true;
                    case 173: name = "PUSKILL"; return true;
                    case 174: name = "Guangzhou Hao Jia Ye Technology Co"; return true;
                    case 47: name = "Ming Xin Limited"; return true;
                    case 176: name = "Barefoot Networks"; return true;
                    case 49: name = "Biwin Semiconductor (HK) Co Ltd"; return true;
                    case 50: name = "UD INFO Corporation"; return true;
                    case 179: name = "Trek Technology (S) PTE Ltd"; return true;
                    case 52: name = "Xiamen Kingblaze Technology Co Ltd"; return true;
                    case 181: name = "Shenzhen Lomica Technology Co Ltd"; return true;
                    case 182: name = "Nuclei System Technology Co Ltd"; return true;
                    case 55: name = "Wuhan Xun Zhan Electronic Technology"; return true;
                    case 56: name = "Shenzhen Ingacom Semiconductor Ltd"; return true;
                    case 185: name = "Zotac Technology Ltd"; return true;
                    case 186: name = "Foxline"; return true;
                    case 59: name = "Shenzhen Farasia Science Technology"; return true;
                    case 188: name = "Efinix Inc"; return true;
                    case 61: name = "Hua Nan San Xian Technology Co Ltd"; return true;
                    case 62: name = "Goldtech Electronics Co Ltd"; return true;
                    case 191: name = "Shanghai Han Rong Microelectronics Co"; return true;
                    case 64: name = "Shenzhen Zhongguang Yunhe Trading"; return true;
                    case 193: name = "Smart Shine(QingDao) Microelectronics"; return true;
                    case 194: name = "Thermaltake Technology Co Ltd"; return true;
                    // The apostrophe in this literal is U+2019. Callers that normalise or compare
                    // names in ASCII have to allow for it.
                    case 67: name = "Shenzhen O’Yang Maile Technology Ltd"; return true;
                    case 196: name = "UPMEM"; return true;
                    case 69: name = "Chun Well Technology Holding Limited"; return true;
                    case 70: name = "Astera Labs Inc"; return true;
                    case 199: name = "Winconway"; return true;
                    case 200: name = "Advantech Co Ltd"; return true;
                    case 73: name = "Chengdu Fengcai Electronic Technology"; return true;
                    case 74: name = "The Boeing Company"; return true;
                    case 203: name = "Blaize Inc"; return true;
                    case 76: name = "Ramonster Technology Co Ltd"; return true;
                    case 205: name = "Wuhan Naonongmai Technology Co Ltd"; return true;
                    case 206: name = "Shenzhen Hui ShingTong Technology"; return true;
                    case 79: name = "Yourlyon"; return true;
                    case 208: name = "Fabu Technology"; return true;
                    case 81: name = "Shenzhen Yikesheng Technology Co Ltd"; return true;
                    case 82: name = "NOR-MEM"; return true;
                    case 211: name = "Cervoz Co Ltd"; return true;
                    case 84: name = "Bitmain Technologies Inc."; return true;
                    case 213: name = "Facebook Inc"; return true;
                    // Same string as bank 10 code 205.
                    case 214: name = "Shenzhen Longsys Electronics Co Ltd"; return true;
                    case 87: name = "Guangzhou Siye Electronic Technology"; return true;
                    case 88: name = "Silergy"; return true;
                    case 217: name = "Adamway"; return true;
                    case 218: name = "PZG"; return true;
                    case 91: name = "Shenzhen King Power Electronics"; return true;
                    case 220: name = "Guangzhou ZiaoFu Tranding Co Ltd"; return true;
                    case 93: name = "Shenzhen SKIHOTAR Semiconductor"; return true;
                    case 94: name = "PulseRain Technology"; return true;
                    case 223: name = "Seeker Technology Limited"; return true;
                    case 224: name = "Shenzhen OSCOO Tech Co Ltd"; return true;
                    // Same string as bank 12 code 193.
                    case 97: name = "Shenzhen Yze Technology Co Ltd"; return true;
                    case 98: name = "Shenzhen Jieshuo Electronic Commerce"; return true;
                    case 227: name = "Gazda"; return true;
                    case 100: name = "Hua Wei Technology Co Ltd"; return true;
                    case 229: name = "Esperanto Technologies"; return true;
                    case 230: name = "JinSheng Electronic (Shenzhen) Co Ltd"; return true;
                    case 103: name = "Shenzhen Shi Bolunshuai Technology"; return true;
                    case 104: name = "Shanghai Ruixuan Information Tech"; return true;
                    case 233: name = "Fraunhofer IIS"; return true;
                    case 234: name = "Kandou Bus SA"; return true;
                    case 107: name = "Acer"; return true;
                    case 236: name = "Artmem Technology Co Ltd"; return true;
                    case 109: name = "Gstar Semiconductor Co Ltd"; return true;
                    case 110: name = "ShineDisk"; return true;
                    case 239: name = "Shenzhen CHN Technology Co Ltd"; return true;
                    case 112: name = "UnionChip Semiconductor Co Ltd"; return true;
                    case 241: name = "Tanbassh"; return true;
                    case 242: name = "Shenzhen Tianyu Jieyun Intl Logistics"; return true;
                    case 115: name = "MCLogic Inc"; return true;
                    // Same string as bank 8 code 87.
                    case 244: name = "Eorex Corporation"; return true;
                    case 117: name = "Arm Technology (China) Co Ltd"; return true;
                    case 118: name = "Lexar Co Limited"; return true;
                    case 247: name = "QinetiQ Group plc"; return true;
                    case 248: name = "Exascend"; return true;
                    case 121: name = "Hong Kong Hyunion Electronics Co Ltd"; return true;
                    case 122: name = "Shenzhen Banghong Electronics Co Ltd"; return true;
                    case 251: name = "MBit Wireless Inc"; return true;
                    case 124: name = "Hex Five Security Inc"; return true;
                    case 253: name = "ShenZhen Juhor Precision Tech Co Ltd"; return true;
                    case 254: name = "Shenzhen Reeinno Technology Co Ltd"; return true;
                }
                // Ends bank 11; a miss continues to the fallback.
                break;
            // Bank 12 is complete: 126 named codes and 122 bare labels. Example: 112 (0b1110000,
            // three bits) is named, and 240, with four bits, is bare.
            case 12:
                // Trace: bank 12 with code 220 (0b11011100, five bits) returns true. Code 92
                // (0b1011100, four bits) is bare and returns false.
                switch (code)
                {
                    // Code 116 (0b1110100, four bits) is bare here, and its partner 244, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 12's bare codes. Control goes next to the bank's closing
                        // break and then to the fallback.
                        break;
                    // First named code of bank 12. As in the other banks, each section returns as
                    // soon as name is set.
                    case 1: name = "ABIT Electronics (Shenzhen) Co Ltd"; return true;
                    case 2: name = "Semidrive"; return true;
                    case 131: name = "MyTek Electronics Corp"; return true;
                    case 4: name = "Wxilicon Technology Co Ltd"; return true;
                    case 133: name = "Shenzhen Chiway Technology Co Ltd"; return true;
                    case 134: name = "Ghost Wolf"; return true;
                    case 7: name = "LiSion Technologies Inc"; return true;
                    case 8: name = "Power Active Co Ltd"; return true;
                    case 137: name = "Pioneer High Fidelity Taiwan Co. Ltd"; return true;
                    case 138: name = "LuoSilk"; return true;
                    // Same string as bank 11 code 162.
                    case 11: name = "Shenzhen Chuangshifeida Technology"; return true;
                    case 140: name = "Black Sesame Technologies Inc"; return true;
                    case 13: name = "Jiangsu Xinsheng Intelligent Technology"; return true;
                    case 14: name = "MLOONG"; return true;
                    case 143: name = "Quadratica LLC"; return true;
                    case 16: name = "Anpec Electronics"; return true;
                    // The apostrophe here is U+2019, so this name does not compare equal to a
                    // spelling that uses the ASCII character.
                    case 145: name = "Xi’an Morebeck Semiconductor Tech Co"; return true;
                    case 146: name = "Kingbank Technology Co Ltd"; return true;
                    case 19: name = "ITRenew Inc"; return true;
                    case 148: name = "Shenzhen Eaget Innovation Tech Ltd"; return true;
                    case 21: name = "Jazer"; return true;
                    case 22: name = "Xiamen Semiconductor Investment Group"; return true;
                    case 151: name = "Guangzhou Longdao Network Tech Co"; return true;
                    case 152: name = "Shenzhen Futian SEC Electronic Market"; return true;
                    case 25: name = "Allegro Microsystems LLC"; return true;
                    case 26: name = "Hunan RunCore Innovation Technology"; return true;
                    case 155: name = "C-Corsa Technology"; return true;
                    case 28: name = "Zhuhai Chuangfeixin Technology Co Ltd"; return true;
                    case 157: name = "Beijing InnoMem Technologies Co Ltd"; return true;
                    case 158: name = "YooTin"; return true;
                    case 31: name = "Shenzhen Pengxiong Technology Co Ltd"; return true;
                    case 32: name = "Dongguan Yingbang Commercial Trading Co"; return true;
                    case 161: name = "Shenzhen Ronisys Electronics Co Ltd"; return true;
                    case 162: name = "Hongkong Xinlan Guangke Co Ltd"; return true;
                    case 35: name = "Apex Microelectronics Co Ltd"; return true;
                    case 164: name = "Beijing Hongda Jinming Technology Co Ltd"; return true;
                    case 37: name = "Ling Rui Technology (Shenzhen) Co Ltd"; return true;
                    // Same string as bank 14 code 244.
                    case 38: name = "Hongkong Hyunion Electronics Co Ltd"; return true;
                    case 167: name = "Starsystems Inc"; return true;
                    case 168: name = "Shenzhen Yingjiaxun Industrial Co Ltd"; return true;
                    case 41: name = "Dongguan Crown Code Electronic Commerce"; return true;
                    case 42: name = "Monolithic Power Systems Inc"; return true;
                    case 171: name = "WuHan SenNaiBo E-Commerce Co Ltd"; return true;
                    // Same string as bank 13 code 124.
                    case 44: name = "Hangzhou Hikstorage Technology Co"; return true;
                    case 173: name = "Shenzhen Goodix Technology Co Ltd"; return true;
                    case 174: name = "Aigo Electronic Technology Co Ltd"; return true;
                    case 47: name = "Hefei Konsemi Storage Technology Co Ltd"; return true;
                    case 176: name = "Cactus Technologies Limited"; return true;
                    case 49: name = "DSIN"; return true;
                    case 50: name = "Blu Wireless Technology"; return true;
                    case 179: name = "Nanjing UCUN Technology Inc"; return true;
                    case 52: name = "Acacia Communications"; return true;
                    case 181: name = "Beijinjinshengyihe Technology Co Ltd"; return true;
                    case 182: name = "Zyzyx"; return true;
                    case 55: name = "C-SKY Microsystems Co Ltd (XuanTie)"; return true;
                    case 56: name = "Shenzhen Hystou Technology Co Ltd"; return true;
                    case 185: name = "Syzexion"; return true;
                    case 186: name = "Kembona"; return true;
                    // Same string as bank 15 code 98.
                    case 59: name = "Qingdao Thunderobot Technology Co Ltd"; return true;
                    case 188: name = "Morse Micro"; return true;
                    case 61: name = "Shenzhen Envida Technology Co Ltd"; return true;
                    case 62: name = "UDStore Solution Limited"; return true;
                    case 191: name = "Shunlie"; return true;
                    case 64: name = "Shenzhen Xin Hong Rui Tech Ltd"; return true;
                    // Same string as bank 11 code 97.
                    case 193: name = "Shenzhen Yze Technology Co Ltd"; return true;
                    case 194: name = "Shenzhen Huang Pu He Xin Technology"; return true;
                    case 67: name = "Xiamen Pengpai Microelectronics Co Ltd"; return true;
                    case 196: name = "JISHUN"; return true;
                    case 69: name = "Shenzhen WODPOSIT Technology Co"; return true;
                    case 70: name = "Unistar"; return true;
                    case 199: name = "UNICORE Electronic (Suzhou) Co Ltd"; return true;
                    case 200: name = "Axonne Inc"; return true;
                    case 73: name = "Shenzhen SOVERECA Technology Co"; return true;
                    case 74: name = "Dire Wolf"; return true;
                    case 203: name = "Whampoa Core Technology Co Ltd"; return true;
                    case 76: name = "CSI Halbleiter GmbH"; return true;
                    case 205: name = "ONE Semiconductor"; return true;
                    case 206: name = "SimpleMachines Inc"; return true;
                    case 79: name = "Shenzhen Chengyi Qingdian Electronic"; return true;
                    case 208: name = "Shenzhen Xinlianxin Network Technology"; return true;
                    case 81: name = "Vayyar Imaging Ltd"; return true;
                    case 82: name = "Paisen Network Technology Co Ltd"; return true;
                    case 211: name = "Shenzhen Fengwensi Technology Co Ltd"; return true;
                    case 84: name = "Caplink Technology Limited"; return true;
                    case 213: name = "JJT Solution Co Ltd"; return true;
                    case 214: name = "HOSIN Global Electronics Co Ltd"; return true;
                    case 87: name = "Shenzhen KingDisk Century Technology"; return true;
                    case 88: name = "SOYO"; return true;
                    case 217: name = "DIT Technology Co Ltd"; return true;
                    case 218: name = "iFound"; return true;
                    case 91: name = "Aril Computer Company"; return true;
                    case 220: name = "ASUS"; return true;
                    case 93: name = "Shenzhen Ruiyingtong Technology Co"; return true;
                    case 94: name = "HANA Micron"; return true;
                    case 223: name = "RANSOR"; return true;
                    case 224: name = "Axiado Corporation"; return true;
                    case 97: name = "Tesla Corporation"; return true;
                    case 98: name = "Pingtouge (Shanghai) Semiconductor Co"; return true;
                    case 227: name = "S3Plus Technologies SA"; return true;
                    case 100: name = "Integrated Silicon Solution Israel Ltd"; return true;
                    case 229: name = "GreenWaves Technologies"; return true;
                    case 230: name = "NUVIA Inc"; return true;
                    case 103: name = "Guangzhou Shuvrwine Technology Co"; return true;
                    case 104: name = "Shenzhen Hangshun Chip Technology"; return true;
                    case 233: name = "Chengboliwei Electronic Business"; return true;
                    case 234: name = "Kowin Technology HK Limited"; return true;
                    case 107: name = "Euronet Technology Inc"; return true;
                    case 236: name = "SCY"; return true;
                    case 109: name = "Shenzhen Xinhongyusheng Electrical"; return true;
                    case 110: name = "PICOCOM"; return true;
                    case 239: name = "Shenzhen Toooogo Memory Technology"; return true;
                    case 112: name = "VLSI Solution"; return true;
                    case 241: name = "Costar Electronics Inc"; return true;
                    case 242: name = "Shenzhen Huatop Technology Co Ltd"; return true;
                    case 115: name = "Inspur Electronic Information Industry"; return true;
                    case 244: name = "Shenzhen Boyuan Computer Technology"; return true;
                    case 117: name = "Beijing Welldisk Electronics Co Ltd"; return true;
                    case 118: name = "Suzhou EP Semicon Co Ltd"; return true;
                    case 247: name = "Zhejiang Dahua Memory Technology"; return true;
                    case 248: name = "Virtu Financial"; return true;
                    case 121: name = "Datotek International Co Ltd"; return true;
                    case 122: name = "Telecom and Microelectronics Industries"; return true;
                    case 251: name = "Echow Technology Ltd"; return true;
                    case 124: name = "APEX-INFO"; return true;
                    case 253: name = "Yingpark"; return true;
                    case 254: name = "Shenzhen Bigway Tech Co Ltd"; return true;
                }
                // Ends bank 12; a miss continues to the fallback.
                break;
            // Bank 13 is complete. Example: 115 (0b1110011, five bits) is named, and 243, with six
            // bits, is bare.
            case 13:
                // Trace: code 239 (0b11101111, seven bits) returns true. Code 111 (0b1101111, six
                // bits) is bare and returns false.
                switch (code)
                {
                    // Code 119 (0b1110111, six bits) is bare here, and its partner 247, with seven
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 13's bare codes. A bare match and a value with no label
                        // end the same way.
                        break;
                    // First named section of bank 13.
                    case 1: name = "Beijing Haawking Technology Co Ltd"; return true;
                    case 2: name = "Open HW Group"; return true;
                    case 131: name = "JHICC"; return true;
                    case 4: name = "ncoder AG"; return true;
                    case 133: name = "ThinkTech Information Technology Co"; return true;
                    case 134: name = "Shenzhen Chixingzhe Technology Co Ltd"; return true;
                    case 7: name = "Biao Ram Technology Co Ltd"; return true;
                    case 8: name = "Shenzhen Kaizhuoyue Electronics Co Ltd"; return true;
                    case 137: name = "Shenzhen YC Storage Technology Co Ltd"; return true;
                    case 138: name = "Shenzhen Chixingzhe Technology Co"; return true;
                    case 11: name = "Wink Semiconductor (Shenzhen) Co Ltd"; return true;
                    case 140: name = "AISTOR"; return true;
                    case 13: name = "Palma Ceia SemiDesign"; return true;
                    case 14: name = "EM Microelectronic-Marin SA"; return true;
                    case 143: name = "Shenzhen Monarch Memory Technology"; return true;
                    case 16: name = "Reliance Memory Inc"; return true;
                    case 145: name = "Jesis"; return true;
                    case 146: name = "Espressif Systems (Shanghai) Co Ltd"; return true;
                    case 19: name = "Shenzhen Sati Smart Technology Co Ltd"; return true;
                    case 148: name = "NeuMem Co Ltd"; return true;
                    case 21: name = "Lifelong"; return true;
                    case 22: name = "Beijing Oitech Technology Co Ltd"; return true;
                    case 151: name = "Groupe LDLC"; return true;
                    case 152: name = "Semidynamics Technology Services SLU"; return true;
                    case 25: name = "swordbill"; return true;
                    case 26: name = "YIREN"; return true;
                    case 155: name = "Shenzhen Yinxiang Technology Co Ltd"; return true;
                    case 28: name = "PoweV Electronic Technology Co Ltd"; return true;
                    case 157: name = "LEORICE"; return true;
                    case 158: name = "Waymo LLC"; return true;
                    case 31: name = "Ventana Micro Systems"; return true;
                    case 32: name = "Hefei Guangxin Microelectronics Co Ltd"; return true;
                    case 161: name = "Shenzhen Sooner Industrial Co Ltd"; return true;
                    case 162: name = "Horizon Robotics"; return true;
                    case 35: name = "Tangem AG"; return true;
                    case 164: name = "FuturePath Technology (Shenzhen) Co"; return true;
                    case 37: name = "RC Module"; return true;
                    case 38: name = "Timetec International Inc"; return true;
                    case 167: name = "ICMAX Technologies Co Limited"; return true;
                    case 168: name = "Lynxi Technologies Ltd Co"; return true;
                    case 41: name = "Guangzhou Taisupanke Computer Equipment"; return true;
                    case 42: name = "Ceremorphic Inc"; return true;
                    case 171: name = "Biwin Storage Technology Co Ltd"; return true;
                    case 44: name = "Beijing ESWIN Computing Technology"; return true;
                    case 173: name = "WeForce Co Ltd"; return true;
                    case 174: name = "Shenzhen Fanxiang Information Technology"; return true;
                    case 47: name = "Unisoc"; return true;
                    case 176: name = "YingChu"; return true;
                    case 49: name = "GUANCUN"; return true;
                    case 50: name = "IPASON"; return true;
                    case 179: name = "Ayar Labs"; return true;
                    case 52: name = "Amazon"; return true;
                    case 181: name = "Shenzhen Xinxinshun Technology Co"; return true;
                    case 182: name = "Galois Inc"; return true;
                    case 55: name = "Ubilite Inc"; return true;
                    case 56: name = "Shenzhen Quanxing Technology Co Ltd"; return true;
                    case 185: name = "Group RZX Technology LTDA"; return true;
                    // Uses U+2019 for the apostrophe, like a few other literals in this method.
                    case 186: name = "Yottac Technology (XI’AN) Cooperation"; return true;
                    case 59: name = "Shenzhen RuiRen Technology Co Ltd"; return true;
                    case 188: name = "Group Star Technology Co Ltd"; return true;
                    case 61: name = "RWA (Hong Kong) Ltd"; return true;
                    case 62: name = "Genesys Logic Inc"; return true;
                    case 191: name = "T3 Robotics Inc."; return true;
                    case 64: name = "Biostar Microtech International Corp"; return true;
                    case 193: name = "Shenzhen SXmicro Technology Co Ltd"; return true;
                    case 194: name = "Shanghai Yili Computer Technology Co"; return true;
                    case 67: name = "Zhixin Semicoducotor Co Ltd"; return true;
                    case 196: name = "uFound"; return true;
                    case 69: name = "Aigo Data Security Technology Co. Ltd"; return true;
                    case 70: name = ".GXore Technologies"; return true;
                    case 199: name = "Shenzhen Pradeon Intelligent Technology"; return true;
                    case 200: name = "Power LSI"; return true;
                    case 73: name = "PRIME"; return true;
                    case 74: name = "Shenzhen Juyang Innovative Technology"; return true;
                    case 203: name = "CERVO"; return true;
                    case 76: name = "SiEngine Technology Co., Ltd."; return true;
                    case 205: name = "Beijing Unigroup Tsingteng MicroSystem"; return true;
                    case 206: name = "Brainsao GmbH"; return true;
                    case 79: name = "Credo Technology Group Ltd"; return true;
                    case 208: name = "Shanghai Biren Technology Co Ltd"; return true;
                    case 81: name = "Nucleu Semiconductor"; return true;
                    case 82: name = "Shenzhen Guangshuo Electronics Co Ltd"; return true;
                    case 211: name = "ZhongsihangTechnology Co Ltd"; return true;
                    case 84: name = "Suzhou Mainshine Electronic Co Ltd."; return true;
                    case 213: name = "Guangzhou Riss Electronic Technology"; return true;
                    case 214: name = "Shenzhen Cloud Security Storage Co"; return true;
                    case 87: name = "ROG"; return true;
                    case 88: name = "Perceive"; return true;
                    case 217: name = "e-peas"; return true;
                    case 218: name = "Fraunhofer IPMS"; return true;
                    case 91: name = "Shenzhen Daxinlang Electronic Tech Co"; return true;
                    case 220: name = "Abacus Peripherals Private Limited"; return true;
                    case 93: name = "OLOy Technology"; return true;
                    case 94: name = "Wuhan P&S Semiconductor Co Ltd"; return true;
                    case 223: name = "Sitrus Technology"; return true;
                    case 224: name = "AnHui Conner Storage Co Ltd"; return true;
                    case 97: name = "Rochester Electronics"; return true;
                    case 98: name = "Wuxi Smart Memories Technologies Co"; return true;
                    case 227: name = "Star Memory"; return true;
                    case 100: name = "Agile Memory Technology Co Ltd"; return true;
                    case 229: name = "MEJEC"; return true;
                    case 230: name = "Rockchip Electronics Co Ltd"; return true;
                    case 103: name = "Dongguan Guanma e-commerce Co Ltd"; return true;
                    case 104: name = "Rayson Hi-Tech (SZ) Limited"; return true;
                    case 233: name = "MINRES Technologies GmbH"; return true;
                    case 234: name = "Himax Technologies Inc"; return true;
                    case 107: name = "Shenzhen Cwinner Technology Co Ltd"; return true;
                    case 236: name = "Tecmiyo"; return true;
                    case 109: name = "Shenzhen Suhuicun Technology Co Ltd"; return true;
                    case 110: name = "Vickter Electronics Co. Ltd."; return true;
                    case 239: name = "lowRISC"; return true;
                    case 112: name = "EXEGate FZE"; return true;
                    case 241: name = "Shenzhen 9 Chapter Technologies Co"; return true;
                    case 242: name = "Addlink"; return true;
                    case 115: name = "Starsway"; return true;
                    case 244: name = "Pensando Systems Inc."; return true;
                    case 117: name = "AirDisk"; return true;
                    case 118: name = "Shenzhen Speedmobile Technology Co"; return true;
                    case 247: name = "PEZY Computing"; return true;
                    case 248: name = "Extreme Engineering Solutions Inc"; return true;
                    case 121: name = "Shangxin Technology Co Ltd"; return true;
                    case 122: name = "Shanghai Zhaoxin Semiconductor Co"; return true;
                    case 251: name = "Xsight Labs Ltd"; return true;
                    // Same string as bank 12 code 44.
                    case 124: name = "Hangzhou Hikstorage Technology Co"; return true;
                    case 253: name = "Dell Technologies"; return true;
                    case 254: name = "Guangdong StarFive Technology Co"; return true;
                }
                // Ends bank 13; a miss continues to the fallback.
                break;
            // Bank 14 is complete. Example: 117 (0b1110101, five bits) is named, and 245, with six
            // bits, is bare.
            case 14:
                // Trace: code 223 (0b11011111, seven bits) returns true. Code 95 (0b1011111, six
                // bits) is bare and returns false.
                switch (code)
                {
                    // Code 120 (0b1111000, four bits) is bare here, and its partner 248, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 14's bare codes. name is assigned later, by the fallback.
                        break;
                    // First named section of bank 14.
                    case 1: name = "TECOTON"; return true;
                    case 2: name = "Abko Co Ltd"; return true;
                    case 131: name = "Shenzhen Feisrike Technology Co Ltd"; return true;
                    case 4: name = "Shenzhen Sunhome Electronics Co Ltd"; return true;
                    case 133: name = "Global Mixed-mode Technology Inc"; return true;
                    case 134: name = "Shenzhen Weien Electronics Co Ltd."; return true;
                    case 7: name = "Shenzhen Cooyes Technology Co Ltd"; return true;
                    case 8: name = "ShenZhen ChaoYing ZhiNeng Technology"; return true;
                    case 137: name = "E-Rockic Technology Company Limited"; return true;
                    case 138: name = "Aerospace Science Memory Shenzhen"; return true;
                    case 11: name = "Shenzhen Quanji Technology Co Ltd"; return true;
                    case 140: name = "Dukosi"; return true;
                    case 13: name = "Maxell Corporation of America"; return true;
                    case 14: name = "Shenshen Xinxintao Electronics Co Ltd"; return true;
                    case 143: name = "Zhuhai Sanxia Semiconductor Co Ltd"; return true;
                    case 16: name = "Groq Inc"; return true;
                    case 145: name = "AstraTek"; return true;
                    case 146: name = "Shenzhen Xinyuze Technology Co Ltd"; return true;
                    case 19: name = "All Bit Semiconductor"; return true;
                    case 148: name = "ACFlow"; return true;
                    case 21: name = "Shenzhen Sipeed Technology Co Ltd"; return true;
                    case 22: name = "Linzhi Hong Kong Co Limited"; return true;
                    case 151: name = "Supreme Wise Limited"; return true;
                    case 152: name = "Blue Cheetah Analog Design Inc"; return true;
                    case 25: name = "Hefei Laiku Technology Co Ltd"; return true;
                    case 26: name = "Zord"; return true;
                    case 155: name = "SBO Hearing A/S"; return true;
                    case 28: name = "Regent Sharp International Limited"; return true;
                    case 157: name = "Permanent Potential Limited"; return true;
                    case 158: name = "Creative World International Limited"; return true;
                    case 31: name = "Base Creation International Limited"; return true;
                    case 32: name = "Shenzhen Zhixin Chuanglian Technology"; return true;
                    case 161: name = "Protected Logic Corporation"; return true;
                    case 162: name = "Sabrent"; return true;
                    case 35: name = "Union Memory"; return true;
                    case 164: name = "NEUCHIPS Corporation"; return true;
                    case 37: name = "Ingenic Semiconductor Co Ltd"; return true;
                    case 38: name = "SiPearl"; return true;
                    case 167: name = "Shenzhen Actseno Information Technology"; return true;
                    case 168: name = "RIVAI Technologies (Shenzhen) Co Ltd"; return true;
                    case 41: name = "Shenzhen Sunny Technology Co Ltd"; return true;
                    case 42: name = "Cott Electronics Ltd"; return true;
                    case 171: name = "Shanghai Synsense Technologies Co Ltd"; return true;
                    case 44: name = "Shenzhen Jintang Fuming Optoelectronics"; return true;
                    case 173: name = "CloudBEAR LLC"; return true;
                    case 174: name = "Emzior, LLC"; return true;
                    case 47: name = "Ehiway Microelectronic Science Tech Co"; return true;
                    case 176: name = "UNIM Innovation Technology (Wu XI)"; return true;
                    case 49: name = "GDRAMARS"; return true;
                    case 50: name = "Meminsights Technology"; return true;
                    case 179: name = "Zhuzhou Hongda Electronics Corp Ltd"; return true;
                    case 52: name = "Luminous Computing Inc"; return true;
                    case 181: name = "PROXMEM"; return true;
                    case 182: name = "Draper Labs"; return true;
                    case 55: name = "ORICO Technologies Co. Ltd."; return true;
                    case 56: name = "Space Exploration Technologies Corp"; return true;
                    case 185: name = "AONDEVICES Inc"; return true;
                    case 186: name = "Shenzhen Netforward Micro Electronic"; return true;
                    case 59: name = "Syntacore Ltd"; return true;
                    case 188: name = "Shenzhen Secmem Microelectronics Co"; return true;
                    case 61: name = "ONiO As"; return true;
                    case 62: name = "Shenzhen Peladn Technology Co Ltd"; return true;
                    case 191: name = "O-Cubes Shanghai Microelectronics"; return true;
                    case 64: name = "ASTC"; return true;
                    case 193: name = "UMIS"; return true;
                    case 194: name = "Paradromics"; return true;
                    case 67: name = "Sinh Micro Co Ltd"; return true;
                    case 196: name = "Metorage Semiconductor Technology Co"; return true;
                    case 69: name = "Aeva Inc"; return true;
                    case 70: name = "HongKong Hyunion Electronics Co Ltd"; return true;
                    case 199: name = "China Flash Co Ltd"; return true;
                    case 200: name = "Sunplus Technology Co Ltd"; return true;
                    case 73: name = "Idaho Scientific"; return true;
                    case 74: name = "Suzhou SF Micro Electronics Co Ltd"; return true;
                    case 203: name = "IMEX Cap AG"; return true;
                    case 76: name = "Fitipower Integrated Technology Co Ltd"; return true;
                    case 205: name = "ShenzhenWooacme Technology Co Ltd"; return true;
                    case 206: name = "KeepData Original Chips"; return true;
                    case 79: name = "Rivos Inc"; return true;
                    case 208: name = "Big Innovation Company Limited"; return true;
                    case 81: name = "Wuhan YuXin Semiconductor Co Ltd"; return true;
                    case 82: name = "United Memory Technology (Jiangsu)"; return true;
                    case 211: name = "PQShield Ltd"; return true;
                    case 84: name = "ArchiTek Corporation"; return true;
                    case 213: name = "ShenZhen AZW Technology Co Ltd"; return true;
                    case 214: name = "Hengchi Zhixin (Dongguan) Technology"; return true;
                    case 87: name = "Eggtronic Engineering Spa"; return true;
                    // Same string as bank 15 code 7.
                    case 88: name = "Fusontai Technology"; return true;
                    case 217: name = "PULP Platform"; return true;
                    case 218: name = "Koitek Electronic Technology (Shenzhen) Co"; return true;
                    case 91: name = "Shenzhen Jiteng Network Technology Co"; return true;
                    case 220: name = "Aviva Links Inc"; return true;
                    case 93: name = "Trilinear Technologies Inc"; return true;
                    case 94: name = "Shenzhen Developer Microelectronics Co"; return true;
                    case 223: name = "Guangdong OPPO Mobile Telecommunication"; return true;
                    case 224: name = "Akeana"; return true;
                    case 97: name = "Lyczar"; return true;
                    case 98: name = "QJTEK"; return true;
                    case 227: name = "Shenzhen Shangzhaoyuan Technology"; return true;
                    case 100: name = "Han Stor"; return true;
                    case 229: name = "China Micro Semicon Co., Ltd."; return true;
                    case 230: name = "Shenzhen Zhuqin Technology Co Ltd"; return true;
                    case 103: name = "Shanghai Ningyuan Electronic Technology"; return true;
                    case 104: name = "Auradine"; return true;
                    case 233: name = "Suzhou Yishuo Electronics Co Ltd"; return true;
                    case 234: name = "Faurecia Clarion Electronics"; return true;
                    case 107: name = "SiMa Technologies"; return true;
                    case 236: name = "CFD Sales Inc"; return true;
                    case 109: name = "Suzhou Comay Information Co Ltd"; return true;
                    case 110: name = "Yentek"; return true;
                    case 239: name = "Qorvo Inc"; return true;
                    case 112: name = "Shenzhen Youzhi Computer Technology"; return true;
                    case 241: name = "Sychw Technology (Shenzhen) Co Ltd"; return true;
                    case 242: name = "MK Founder Technology Co Ltd"; return true;
                    case 115: name = "Siliconwaves Technologies Co Ltd"; return true;
                    // Same string as bank 12 code 38.
                    case 244: name = "Hongkong Hyunion Electronics Co Ltd"; return true;
                    case 117: name = "Shenzhen Xinxinzhitao Electronics Business"; return true;
                    case 118: name = "Shenzhen HenQi Electronic Commerce Co"; return true;
                    case 247: name = "Shenzhen Jingyi Technology Co Ltd"; return true;
                    case 248: name = "Xiaohua Semiconductor Co. Ltd."; return true;
                    case 121: name = "Shenzhen Dalu Semiconductor Technology"; return true;
                    case 122: name = "Shenzhen Ninespeed Electronics Co Ltd"; return true;
                    case 251: name = "ICYC Semiconductor Co Ltd"; return true;
                    case 124: name = "Shenzhen Jaguar Microsystems Co Ltd"; return true;
                    case 253: name = "Beijing EC-Founder Co Ltd"; return true;
                    case 254: name = "Shenzhen Taike Industrial Automation Co"; return true;
                }
                // Ends bank 14; a miss continues to the fallback.
                break;
            // Bank 15 is complete. Example: 121 (0b1111001, five bits) is named, and 249, with six
            // bits, is bare.
            case 15:
                // Trace: code 251 (0b11111011, seven bits) returns true. Code 123 (0b1111011, six
                // bits) is bare and returns false.
                switch (code)
                {
                    // Code 113 (0b1110001, four bits) is bare here, and its partner 241, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 15's bare codes.
                        break;
                    // First named section of bank 15.
                    case 1: name = "Kalray SA"; return true;
                    case 2: name = "Shanghai Iluvatar CoreX Semiconductor Co"; return true;
                    case 131: name = "Fungible Inc"; return true;
                    case 4: name = "Song Industria E Comercio de Eletronicos"; return true;
                    case 133: name = "DreamBig Semiconductor Inc"; return true;
                    case 134: name = "ChampTek Electronics Corp"; return true;
                    // Same string as bank 14 code 88.
                    case 7: name = "Fusontai Technology"; return true;
                    case 8: name = "Endress Hauser AG"; return true;
                    case 137: name = "altec ComputerSysteme GmbH"; return true;
                    case 138: name = "UltraRISC Technology (Shanghai) Co Ltd"; return true;
                    case 11: name = "Shenzhen Jing Da Kang Technology Co Ltd"; return true;
                    case 140: name = "Hangzhou Hongjun Microelectronics Co Ltd"; return true;
                    case 13: name = "Pliops Ltd"; return true;
                    case 14: name = "Cix Technology (Shanghai) Co Ltd"; return true;
                    case 143: name = "TeraDevices Inc"; return true;
                    case 16: name = "SpacemiT (Hangzhou)Technology Co Ltd"; return true;
                    // Codes 145 and 146 of this same bank carry identical strings, so even within
                    // one bank a name does not identify a single code.
                    case 145: name = "InnoPhase loT Inc"; return true;
                    case 146: name = "InnoPhase loT Inc"; return true;
                    case 19: name = "Yunhight Microelectronics"; return true;
                    case 148: name = "Samnix"; return true;
                    case 21: name = "HKC Storage Co Ltd"; return true;
                    case 22: name = "Chiplego Technology (Shanghai) Co Ltd"; return true;
                    case 151: name = "StoreSkill"; return true;
                    case 152: name = "Shenzhen Astou Technology Company"; return true;
                    case 25: name = "Guangdong LeapFive Technology Limited"; return true;
                    case 26: name = "Jin JuQuan"; return true;
                    case 155: name = "Huaxuan Technology (Shenzhen) Co Ltd"; return true;
                    case 28: name = "Gigastone Corporation"; return true;
                    case 157: name = "Kinsotin"; return true;
                    case 158: name = "PengYing"; return true;
                    case 31: name = "Shenzhen Xunhi Technology Co Ltd"; return true;
                    case 32: name = "FOXX Storage Inc"; return true;
                    case 161: name = "Shanghai Belling Corporation Ltd"; return true;
                    case 162: name = "Glenfy Tech Co Ltd"; return true;
                    case 35: name = "Sahasra Semiconductors Pvt Ltd"; return true;
                    case 164: name = "Chongqing SeekWave Technology Co Ltd"; return true;
                    case 37: name = "Shenzhen Zhixing Intelligent Manufacturing"; return true;
                    case 38: name = "Ethernovia"; return true;
                    case 167: name = "Shenzhen Xinrongda Technology Co Ltd"; return true;
                    case 168: name = "Hangzhou Clounix Technology Limited"; return true;
                    case 41: name = "JGINYUE"; return true;
                    case 42: name = "Shenzhen Xinwei Semiconductor Co Ltd"; return true;
                    case 171: name = "COLORFIRE Technology Co Ltd"; return true;
                    case 44: name = "B LKE"; return true;
                    case 173: name = "ZHUDIAN"; return true;
                    case 174: name = "REECHO"; return true;
                    case 47: name = "Enphase Energy Inc"; return true;
                    case 176: name = "Shenzhen Yingrui Storage Technology Co Ltd"; return true;
                    case 49: name = "Shenzhen Sinomos Semiconductor Technology"; return true;
                    case 50: name = "O2micro International Limited"; return true;
                    case 179: name = "Axelera AI BV"; return true;
                    case 52: name = "Silicon Legend Technology (Suzhou) Co Ltd"; return true;
                    case 181: name = "Suzhou Novosense Microelectronics Co Ltd"; return true;
                    case 182: name = "Pirateman"; return true;
                    case 55: name = "Yangtze MasonSemi"; return true;
                    case 56: name = "Shanghai Yunsilicon Technology Co Ltd"; return true;
                    case 185: name = "Rayson"; return true;
                    case 186: name = "Alphawave IP"; return true;
                    case 59: name = "Shenzhen Visions Chip Electronic Technology"; return true;
                    case 188: name = "KYO Group"; return true;
                    case 61: name = "Shenzhen Aboison Technology Co Ltd"; return true;
                    case 62: name = "Shenzhen JingSheng Semiconducto Co Ltd"; return true;
                    case 191: name = "Shenzhen Dingsheng Technology Co Ltd"; return true;
                    case 64: name = "EVAS Intelligence Co Ltd"; return true;
                    case 193: name = "Kaibright Electronic Technologies"; return true;
                    case 194: name = "Fraunhofer IMS"; return true;
                    case 67: name = "Shenzhen Xinrui Renhe Technology"; return true;
                    case 196: name = "Beijing Vcore Technology Co Ltd"; return true;
                    case 69: name = "Silicon Innovation Technologies Co Ltd"; return true;
                    case 70: name = "Shenzhen Zhengxinda Technology Co Ltd"; return true;
                    case 199: name = "Shenzhen Remai Electronics Co Lttd"; return true;
                    case 200: name = "Shenzhen Xinruiyan Electronics Co Ltd"; return true;
                    case 73: name = "CEC Huada Electronic Design Co Ltd"; return true;
                    case 74: name = "Westberry Technology Inc"; return true;
                    case 203: name = "Tongxin Microelectronics Co Ltd"; return true;
                    case 76: name = "UNIM Semiconductor (Shang Hai) Co Ltd"; return true;
                    case 205: name = "Shenzhen Qiaowenxingyu Industrial Co Ltd"; return true;
                    case 206: name = "ICC"; return true;
                    case 79: name = "Enfabrica Corporation"; return true;
                    case 208: name = "Niobium Microsystems Inc"; return true;
                    case 81: name = "Xiaoli AI Electronics (Shenzhen) Co Ltd"; return true;
                    case 82: name = "Silicon Mitus"; return true;
                    case 211: name = "Ajiatek Inc"; return true;
                    case 84: name = "HomeNet"; return true;
                    case 213: name = "Shenzhen Shubang Technology Co Ltd"; return true;
                    case 214: name = "Exacta Technologies Ltd"; return true;
                    case 87: name = "Synology"; return true;
                    case 88: name = "Trium Elektronik Bilgi Islem San Ve Dis"; return true;
                    case 217: name = "Wuxi HippStor Technology Co Ltd"; return true;
                    case 218: name = "SSCT"; return true;
                    case 91: name = "Sichuan Heentai Semiconductor Co Ltd"; return true;
                    case 220: name = "Zhejiang University"; return true;
                    case 93: name = "www.shingroup.cn"; return true;
                    case 94: name = "Suzhou Nano Mchip Technology Company"; return true;
                    case 223: name = "Feature Integration Technology Inc"; return true;
                    case 224: name = "d-Matrix"; return true;
                    case 97: name = "Golden Memory"; return true;
                    case 98: name = "Qingdao Thunderobot Technology Co Ltd"; return true;
                    case 227: name = "Shenzhen Tianxiang Chuangxin Technology"; return true;
                    case 100: name = "HYPHY USA"; return true;
                    case 229: name = "Valkyrie"; return true;
                    case 230: name = "Suzhou Hesetc Electronic Technology Co"; return true;
                    case 103: name = "Hainan Zhongyuncun Technology Co Ltd"; return true;
                    case 104: name = "Shenzhen Yousheng Bona Technology Co"; return true;
                    case 233: name = "Shenzhen Xinle Chuang Technology Co"; return true;
                    case 234: name = "DEEPX"; return true;
                    case 107: name = "iStarChip CA LLC"; return true;
                    case 236: name = "Shenzhen Vinreada Technology Co Ltd"; return true;
                    case 109: name = "Novatek Microelectronics Corp"; return true;
                    case 110: name = "Chemgdu EG Technology Co Ltd"; return true;
                    case 239: name = "AGI Technology"; return true;
                    case 112: name = "Syntiant"; return true;
                    // Same string as bank 16 code 171.
                    case 241: name = "AOC"; return true;
                    case 242: name = "GamePP"; return true;
                    case 115: name = "Yibai Electronic Technologies"; return true;
                    case 244: name = "Hangzhou Rencheng Trading Co Ltd"; return true;
                    case 117: name = "HOGE Technology Co Ltd"; return true;
                    case 118: name = "United Micro Technology (Shenzhen) Co"; return true;
                    case 247: name = "Fabric of Truth Inc"; return true;
                    case 248: name = "Elpitech"; return true;
                    case 121: name = "Elitestek"; return true;
                    case 122: name = "Cornelis Networks Inc"; return true;
                    case 251: name = "WingSemi Technologies Co Ltd"; return true;
                    case 124: name = "ForwardEdge ASIC"; return true;
                    case 253: name = "Beijing Future Signet Technology Co Ltd"; return true;
                    case 254: name = "Fine Made Microelectronics Group Co Ltd"; return true;
                }
                // Ends bank 15; a miss continues to the fallback.
                break;
            // Bank 16 is complete. Example: 122 (0b1111010, five bits) is named, and 250, with six
            // bits, is bare.
            case 16:
                // Trace: code 185 (0b10111001, five bits) returns true. Code 57 (0b111001, four
                // bits) is bare and returns false.
                switch (code)
                {
                    // Code 105 (0b1101001, four bits) is bare here, and its partner 233, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 16's bare codes.
                        break;
                    // First named section of bank 16.
                    case 1: name = "CXSH"; return true;
                    case 2: name = "Synconv"; return true;
                    case 131: name = "MULTIUNIT"; return true;
                    case 4: name = "Zero ASIC Corporation"; return true;
                    case 133: name = "NTT Innovative Devices Corporation"; return true;
                    case 134: name = "Xbstor"; return true;
                    case 7: name = "Shenzhen South Electron Co Ltd"; return true;
                    case 8: name = "Iontra Inc"; return true;
                    case 137: name = "SIEFFI Inc"; return true;
                    case 138: name = "HK Winston Electronics Co Limited"; return true;
                    case 11: name = "Anhui SunChip Semiconductor Technology"; return true;
                    case 140: name = "HaiLa Technologies Inc"; return true;
                    case 13: name = "AUTOTALKS"; return true;
                    case 14: name = "Shenzhen Ranshuo Technology Co Limited"; return true;
                    case 143: name = "ScaleFlux"; return true;
                    case 16: name = "XCMemory Co Ltd"; return true;
                    case 145: name = "Guangzhou Beimu Technology Co Ltd"; return true;
                    case 146: name = "Rays Semiconductor Nanjing Co Ltd"; return true;
                    case 19: name = "Milli-Centi Intelligence Technology Jiangsu"; return true;
                    case 148: name = "Zilia Technologies"; return true;
                    case 21: name = "Incore Semiconductors"; return true;
                    case 22: name = "Kinetic Technologies"; return true;
                    case 151: name = "Nanjing Houmo Technology Co Ltd"; return true;
                    case 152: name = "Suzhou Yige Technology Co Ltd"; return true;
                    // Same string as code 42 of this bank.
                    case 25: name = "Shenzhen Techwinsemi Technology Co Ltd"; return true;
                    case 26: name = "Pure Array Technology (Shanghai) Co Ltd"; return true;
                    case 155: name = "Shenzhen Techwinsemi Technology Udstore"; return true;
                    case 28: name = "RISE MODE"; return true;
                    case 157: name = "NEWREESTAR"; return true;
                    case 158: name = "Hangzhou Hualan Microeletronique Co Ltd"; return true;
                    case 31: name = "Senscomm Semiconductor Co Ltd"; return true;
                    case 32: name = "Holt Integrated Circuits"; return true;
                    case 161: name = "Tenstorrent Inc"; return true;
                    case 162: name = "SkyeChip"; return true;
                    case 35: name = "Guangzhou Kaishile Trading Co Ltd"; return true;
                    case 164: name = "Jing Pai Digital Technology (Shenzhen) Co"; return true;
                    case 37: name = "Memoritek"; return true;
                    case 38: name = "Zhejiang Hikstor Technology Co Ltd"; return true;
                    case 167: name = "Memoritek PTE Ltd"; return true;
                    case 168: name = "Longsailing Semiconductor Co Ltd"; return true;
                    case 41: name = "LX Semicon"; return true;
                    case 42: name = "Shenzhen Techwinsemi Technology Co Ltd"; return true;
                    case 171: name = "AOC"; return true;
                    case 44: name = "GOEPEL Electronic GmbH"; return true;
                    case 173: name = "Shenzhen G-Bong Technology Co Ltd"; return true;
                    case 174: name = "Openedges Technology Inc"; return true;
                    case 47: name = "EA Semi Shangahi Limited"; return true;
                    case 176: name = "EMBCORF"; return true;
                    case 49: name = "Shenzhen MicroBT Electronics Technology"; return true;
                    case 50: name = "Shanghai Simor Chip Semiconductor Co"; return true;
                    case 179: name = "Xllbyte"; return true;
                    case 52: name = "Guangzhou Maidite Electronics Co Ltd."; return true;
                    case 181: name = "Zhejiang Changchun Technology Co Ltd"; return true;
                    case 182: name = "Beijing Cloud Security Technology Co Ltd"; return true;
                    case 55: name = "SSTC Technology and Distribution Inc"; return true;
                    case 56: name = "Shenzhen Panmin Technology Co Ltd"; return true;
                    case 185: name = "ITE Tech Inc"; return true;
                    case 186: name = "Beijing Zettastone Technology Co Ltd"; return true;
                    case 59: name = "Powerchip Micro Device"; return true;
                    case 188: name = "Shenzhen Ysemi Computing Co Ltd"; return true;
                    case 61: name = "Shenzhen Titan Micro Electronics Co Ltd"; return true;
                    case 62: name = "Shenzhen Macroflash Technology Co Ltd"; return true;
                    case 191: name = "Advantech Group"; return true;
                    // Same string as bank 17 codes 121 and 248, so three pairs share this name.
                    case 64: name = "Shenzhen Xingjiachen Electronics Co Ltd"; return true;
                    case 193: name = "CHUQI"; return true;
                    case 194: name = "Dongguan Liesun Trading Co Ltd"; return true;
                    case 67: name = "Shenzhen Miuman Technology Co Ltd"; return true;
                    case 196: name = "Shenzhen Techwinsemi Technology Twsc"; return true;
                    case 69: name = "Encharge AI Inc"; return true;
                    case 70: name = "Shenzhen Zhenchuang Electronics Co Ltd"; return true;
                    case 199: name = "Giant Chip Co. Ltd"; return true;
                    case 200: name = "Shenzhen Runner Semiconductor Co Ltd"; return true;
                    case 73: name = "Scalinx"; return true;
                    case 74: name = "Shenzhen Lanqi Electronics Co Ltd"; return true;
                    case 203: name = "CoreComm Technology Co Ltd"; return true;
                    case 76: name = "DLI Memory"; return true;
                    // Same string as code 84 of this bank.
                    case 205: name = "Shenzhen Fidat Technology Co Ltd"; return true;
                    case 206: name = "Hubei Yangtze Mason Semiconductor Tech"; return true;
                    case 79: name = "Flastor"; return true;
                    case 208: name = "PIRATEMAN"; return true;
                    case 81: name = "Barrie Technologies Co Ltd"; return true;
                    case 82: name = "Dynacard Co Ltd"; return true;
                    case 211: name = "Rivian Automotive"; return true;
                    case 84: name = "Shenzhen Fidat Technology Co Ltd"; return true;
                    case 213: name = "Zhejang Weiming Semiconductor Co Ltd"; return true;
                    case 214: name = "Shenzhen Xinhua Micro Technology Co Ltd"; return true;
                    case 87: name = "Duvonn Electronic Technology Co Ltd"; return true;
                    case 88: name = "Shenzhen Xinchang Technology Co Ltd"; return true;
                    case 217: name = "Leidos"; return true;
                    case 218: name = "Keepixo"; return true;
                    case 91: name = "Applied Brain Research Inc"; return true;
                    case 220: name = "Maxio Technology (Hangzhou) Co Ltd"; return true;
                    case 93: name = "HK DCHIP Technology Limited"; return true;
                    case 94: name = "Hitachi-LG Data Storage"; return true;
                    case 223: name = "Shenzhen Huadian Communication Co Ltd"; return true;
                    case 224: name = "Achieve Memory Technology (Suzhou) Co"; return true;
                    case 97: name = "Shenzhen Think Future Semiconductor Co"; return true;
                    case 98: name = "Innosilicon"; return true;
                    case 227: name = "Shenzhen Weilida Technology Co Ltd"; return true;
                    case 100: name = "Agrade Storage (Shenzhen) Co Ltd"; return true;
                    case 229: name = "Shenzhen Worldshine Data Technology Co"; return true;
                    case 230: name = "Mindgrove Technologies"; return true;
                    case 103: name = "BYD Semiconductor Co Ltd"; return true;
                    case 104: name = "Chipsine Semiconductor (Suzhou) Co Ltd"; return true;
                    case 233: name = "Shen Zhen Shi Xun He Shi Ji Dian Zi You"; return true;
                    case 234: name = "Shenzhen Jindacheng Computer Co Ltd"; return true;
                    case 107: name = "Shenzhen Baina Haichuan Technology Co"; return true;
                    case 236: name = "Shanghai Hengshi Electronic Technology"; return true;
                    case 109: name = "Beijing Boyu Tuxian Technology Co Ltd"; return true;
                    case 110: name = "China Chips Star Semiconductor Co Ltd"; return true;
                    case 239: name = "Shenzhen Shenghuacan Technology Co"; return true;
                    case 112: name = "Kinara Inc"; return true;
                    case 241: name = "TRASNA Semiconductor"; return true;
                    case 242: name = "KEYSOM"; return true;
                    case 115: name = "Shenzhen YYF Info Tech Co Ltd"; return true;
                    case 244: name = "Sharetronics Data Technology Co Ltd"; return true;
                    case 117: name = "AptCore Limited"; return true;
                    case 118: name = "Uchampion Semiconductor Co Ltd"; return true;
                    case 247: name = "YCT Semiconductor"; return true;
                    case 248: name = "FADU Inc"; return true;
                    case 121: name = "Hefei CLT Microelectronics Co LTD"; return true;
                    case 122: name = "Smart Technologies (BD) Ltd"; return true;
                    case 251: name = "Zhangdian District Qunyuan Computer Firm"; return true;
                    case 124: name = "Silicon Xpandas Electronics Co Ltd"; return true;
                    case 253: name = "PC Components Y Multimedia S"; return true;
                    case 254: name = "Shenzhen Tanlr Technology Group Co Ltd"; return true;
                }
                // Ends bank 16; a miss continues to the fallback.
                break;
            // Bank 17 is complete. Example: 118 (0b1110110, five bits) is named, and 246, with six
            // bits, is bare.
            case 17:
                // Trace: code 188 (0b10111100, five bits) returns true. Code 60 (0b111100, four
                // bits) is bare and returns false.
                switch (code)
                {
                    // Code 114 (0b1110010, four bits) is bare here, and its partner 242, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 17's bare codes.
                        break;
                    // First named section of bank 17.
                    case 1: name = "Shenzhen JIEQING Technology Co Ltd"; return true;
                    case 2: name = "Orionix"; return true;
                    case 131: name = "JoulWatt Technology Co Ltd"; return true;
                    case 4: name = "Tenstorrent"; return true;
                    case 133: name = "Unis Flash Memory Technology (Chengdu)"; return true;
                    case 134: name = "Huatu Stars"; return true;
                    case 7: name = "Ardor Gaming"; return true;
                    case 8: name = "QuanZhou KunFang Semiconductor Co Ltd"; return true;
                    case 137: name = "EIAI PLANET"; return true;
                    case 138: name = "Ningbo Lingkai Semiconductor Technology Inc"; return true;
                    case 11: name = "Shenzhen Hancun Technology Co Ltd"; return true;
                    case 140: name = "Hongkong Manyi Technology Co Limited"; return true;
                    case 13: name = "Shenzhen Storgon Technology Co Ltd"; return true;
                    case 14: name = "YUNTU Microelectronics"; return true;
                    case 143: name = "Essencore"; return true;
                    case 16: name = "Shenzhen Xingyun Lianchuang Computer Tech"; return true;
                    case 145: name = "ShenZhen Aoscar Digital Tech Co Ltd"; return true;
                    case 146: name = "XOC Technologies Inc"; return true;
                    case 19: name = "BOS Semiconductors"; return true;
                    case 148: name = "Eliyan Corp"; return true;
                    case 21: name = "Hangzhou Lishu Technology Co Ltd"; return true;
                    case 22: name = "Tier IV Inc"; return true;
                    case 151: name = "Wuhan Xuanluzhe Network Technology Co"; return true;
                    case 152: name = "EA Semi (Shanghai) Limited"; return true;
                    case 25: name = "Tech Vision Information Technology Co"; return true;
                    case 26: name = "Zhihe Computing Technology"; return true;
                    case 155: name = "Beijing Apexichips Tech"; return true;
                    case 28: name = "Yemas Holdingsl Limited"; return true;
                    case 157: name = "Eluktronics"; return true;
                    case 158: name = "Walton Digi-Tech Industries Ltd"; return true;
                    case 31: name = "Beijing Qixin Gongli Technology Co Ltd"; return true;
                    case 32: name = "M.RED"; return true;
                    case 161: name = "Shenzhen Damay Semiconductor Co Ltd"; return true;
                    case 162: name = "Corelab Tech Singapore Holding PTE LTD"; return true;
                    case 35: name = "EmBestor Technology Inc"; return true;
                    case 164: name = "XConn Technologies"; return true;
                    case 37: name = "Flagchip"; return true;
                    case 38: name = "CUNNUC"; return true;
                    case 167: name = "SGMicro"; return true;
                    case 168: name = "Lanxin Computing (Shenzhen) Technology"; return true;
                    case 41: name = "FuturePlus Systems LLC"; return true;
                    case 42: name = "Shenzhen Jielong Storage Technology Co"; return true;
                    case 171: name = "Precision Planting LLC"; return true;
                    case 44: name = "Sichuan ZeroneStor Microelectronics Tech"; return true;
                    case 173: name = "The University of Tokyo"; return true;
                    case 174: name = "Aodu (Fujian) Information Technology Co"; return true;
                    case 47: name = "Bytera Memory Inc"; return true;
                    case 176: name = "XSemitron Technology Inc"; return true;
                    case 49: name = "Cloud Ridge Ltd"; return true;
                    case 50: name = "Shenzhen XinChiTai Technology Co Ltd"; return true;
                    case 179: name = "Shenzhen Xinxin Semiconductor Co Ltd"; return true;
                    case 52: name = "Shenzhen ShineKing Electronics Co Ltd."; return true;
                    case 181: name = "Shenzhen Shande Semiconductor Co. Ltd."; return true;
                    case 182: name = "AheadComputing"; return true;
                    case 55: name = "Beijing Ronghua Kangweiye Technology"; return true;
                    case 56: name = "Guangdong Long Wins Semiconductor"; return true;
                    case 185: name = "Shenzhen Wolongtai Technology Co Ltd."; return true;
                    case 186: name = "Vervesemi Microelectronics"; return true;
                    case 59: name = "HRDWYR Ventures Private Limited"; return true;
                    case 188: name = "ENE Technology Inc"; return true;
                    case 61: name = "GOFATOO"; return true;
                    case 62: name = "Shenzhen Jingchu Technology Co Ltd"; return true;
                    case 191: name = "NEVETA"; return true;
                    case 64: name = "RZX"; return true;
                    case 193: name = "Shenzhen Zhongcheng Qingcong Technology Co"; return true;
                    case 194: name = "Shenzhen Heyloo Electronic Technology Co"; return true;
                    case 67: name = "Shenzhen Shanghaowang Electronic Technology"; return true;
                    case 196: name = "Shanghai Qimingxin Semiconductor Technology"; return true;
                    case 69: name = "Great Wall Global Information Technology"; return true;
                    case 70: name = "Beijing Memsilicon Technology Co Ltd"; return true;
                    case 199: name = "Openchip & Software Technologies S L"; return true;
                    case 200: name = "FlashLeap Tech (Shenzhen) Co Ltd"; return true;
                    case 73: name = "Shenzhen JinShanDe Technology Co Ltd"; return true;
                    case 74: name = "RUIBOHU"; return true;
                    case 203: name = "ETA Semiconductor Ltd"; return true;
                    case 76: name = "L&T Semiconductor Technologies Limited"; return true;
                    case 205: name = "RAYSMEM"; return true;
                    case 206: name = "Sichuan Zhongzhao Yongye Semiconductor"; return true;
                    case 79: name = "Shenzhen Ruiyuanchuangxin Technology"; return true;
                    case 208: name = "CSSI South Africa (Pty) Ltd"; return true;
                    case 81: name = "Jeju Semiconductor Corp"; return true;
                    case 82: name = "Origin Code LLC"; return true;
                    case 211: name = "Chengdu Masscore Microelectronics Tech"; return true;
                    case 84: name = "Shenzhen Whalekom Technology Co Ltd"; return true;
                    case 213: name = "femtoAI"; return true;
                    case 214: name = "Shanghai Chip4Tao Technology Co Ltd"; return true;
                    case 87: name = "Shenzhenshijimokkejiyouxiangongsi"; return true;
                    case 88: name = "DEGUA"; return true;
                    case 217: name = "Tengyin CelestialStorage"; return true;
                    case 218: name = "Shenzhen Minder Semiconductor Co Ltd"; return true;
                    case 91: name = "GUANGSUJIE"; return true;
                    case 220: name = "HVLANYN Technology"; return true;
                    case 93: name = "Theo End (Shenzhen) Computing Tech Co"; return true;
                    case 94: name = "Shenzhen Heroje Electronics Co Ltd"; return true;
                    case 223: name = "Guangdong Yuecun Microelectronics Co"; return true;
                    case 224: name = "Foxin Technology"; return true;
                    case 97: name = "JinTech Semiconductor Co Limited"; return true;
                    case 98: name = "Shenzhen Hongred Information Technology Co"; return true;
                    case 227: name = "ZST Inc"; return true;
                    case 100: name = "Veris Danismanlik Limited Sirketi"; return true;
                    case 229: name = "Starblaze"; return true;
                    case 230: name = "Siptechx"; return true;
                    case 103: name = "Djelec"; return true;
                    case 104: name = "Ambarella Corporation"; return true;
                    case 233: name = "SiliconX"; return true;
                    case 234: name = "Shenzhen Tencent Computer System Co"; return true;
                    case 107: name = "Shenzhen Econo Electronic Co Ltd (China)"; return true;
                    // Same string as code 247 of this bank.
                    case 236: name = "Pu Sl Technology (Shenzhen) Co Limited"; return true;
                    case 109: name = "Shenzhen Kimviking Technology Co Ltd"; return true;
                    case 110: name = "Shenzhen Touch Think Intelligence Co Ltd"; return true;
                    case 239: name = "Beijing Institute of Open Source Chip"; return true;
                    case 112: name = "BYTE International Co Ltd"; return true;
                    case 241: name = "Shenzhen ITZR Technology Co Ltd"; return true;
                    case 242: name = "Centre Development Advanced Computing"; return true;
                    case 115: name = "Overlord Labs"; return true;
                    case 244: name = "Shenzhen Chaocun Technology Co Ltd"; return true;
                    case 117: name = "Shenzhen Yuqi Electronics Co Ltd"; return true;
                    case 118: name = "Transsemi Miceoelectronics Co Ltd"; return true;
                    case 247: name = "Pu Sl Technology (Shenzhen) Co Limited"; return true;
                    // Codes 248 and 121 of this bank, on adjacent lines, carry the same string,
                    // which is also the string of bank 16 code 64.
                    case 248: name = "Shenzhen Xingjiachen Electronics Co Ltd"; return true;
                    case 121: name = "Shenzhen Xingjiachen Electronics Co Ltd"; return true;
                    case 122: name = "Shenyang Lianxin Chuangxiang Technology"; return true;
                    case 251: name = "Plusetech Technology (Shenzhen) Co Ltd"; return true;
                    case 124: name = "ChongQing YuJia Smart Storage Digital"; return true;
                    case 253: name = "CTST Co Ltd"; return true;
                    case 254: name = "SSK Corporation"; return true;
                }
                // Ends bank 17; a miss continues to the fallback.
                break;
            // Bank 18 is the last complete bank. Example: 124 (0b1111100, five bits) is named, and
            // 252, with six bits, is bare.
            case 18:
                // Trace: code 254 returns true. Code 126 is in neither list and returns false.
                switch (code)
                {
                    // Code 108 (0b1101100, four bits) is bare here, and its partner 236, with five
                    // bits, is named below.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 39:
                    case 40:
                    case 43:
                    case 45:
                    case 46:
                    case 48:
                    case 51:
                    case 53:
                    case 54:
                    case 57:
                    case 58:
                    case 60:
                    case 63:
                    case 65:
                    case 66:
                    case 68:
                    case 71:
                    case 72:
                    case 75:
                    case 77:
                    case 78:
                    case 80:
                    case 83:
                    case 85:
                    case 86:
                    case 89:
                    case 90:
                    case 92:
                    case 95:
                    case 96:
                    case 99:
                    case 101:
                    case 102:
                    case 105:
                    case 106:
                    case 108:
                    case 111:
                    case 113:
                    case 114:
                    case 116:
                    case 119:
                    case 120:
                    case 123:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                    case 165:
                    case 166:
                    case 169:
                    case 170:
                    case 172:
                    case 175:
                    case 177:
                    case 178:
                    case 180:
                    case 183:
                    case 184:
                    case 187:
                    case 189:
                    case 190:
                    case 192:
                    case 195:
                    case 197:
                    case 198:
                    case 201:
                    case 202:
                    case 204:
                    case 207:
                    case 209:
                    case 210:
                    case 212:
                    case 215:
                    case 216:
                    case 219:
                    case 221:
                    case 222:
                    case 225:
                    case 226:
                    case 228:
                    case 231:
                    case 232:
                    case 235:
                    case 237:
                    case 238:
                    case 240:
                    case 243:
                    case 245:
                    case 246:
                    case 249:
                    case 250:
                    case 252:
                        // Exit for bank 18's bare codes.
                        break;
                    // First named section of bank 18.
                    case 1: name = "Shenzhen Xinruiyun Storage Technology"; return true;
                    case 2: name = "JSC Megapolis-Telecom Region"; return true;
                    case 131: name = "Minpo Corporation"; return true;
                    case 4: name = "Shenzhen Yingzhong Technology Co Ltd"; return true;
                    case 133: name = "Moment Semiconductor Inc"; return true;
                    case 134: name = "Yiweihong (Shenzhen) Electronic Technology Co"; return true;
                    case 7: name = "Shenzhen Dawei Microelectronics Technology Co"; return true;
                    case 8: name = "Shenzhen Zhuoran Electronics Co Ltd"; return true;
                    case 137: name = "Mengxw Electron Ltd"; return true;
                    case 138: name = "Origin Storage Ltd"; return true;
                    case 11: name = "Shanghai RuiPan Electronic Information Tech"; return true;
                    case 140: name = "Fortell Research Inc"; return true;
                    case 13: name = "Jiyi Semiconductor Co Ltd"; return true;
                    case 14: name = "Shenzhen Silicon Hermit Technology Ltd"; return true;
                    case 143: name = "HuiRong Electronic System Engineering Co LTD"; return true;
                    case 16: name = "ALBSEMI (Hangzhou) Co Ltd"; return true;
                    case 145: name = "ULX"; return true;
                    case 146: name = "Sichuan Huazhixincun Technology Co Ltd"; return true;
                    case 19: name = "Shenzhen Yunyue Semiconductor Co Ltd."; return true;
                    case 148: name = "Fortune Sky Enterprise Limited"; return true;
                    case 21: name = "Shenzhen Tianchuang Weiye Technology"; return true;
                    case 22: name = "Shanghai Simchip Technology Group"; return true;
                    case 151: name = "SVOD Project SRO"; return true;
                    case 152: name = "Shenzhen Xunnaying Technology Co Ltd"; return true;
                    case 25: name = "Zhejiang Xinhan Intelligent Manufacturing"; return true;
                    case 26: name = "Shenzhen Tranvita Technology Co Ltd"; return true;
                    case 155: name = "Zhongke Zhichun (Zhuhai) Technology Co"; return true;
                    case 28: name = "Shenzhen Yunmemory AI Technology Co"; return true;
                    case 157: name = "Shenzhen KEHB Electronics Co Ltd"; return true;
                    case 158: name = "Shenzhen EVOC Storage Technology Co"; return true;
                    case 31: name = "Beijing ZhanChuang ZhenHua Technology Co"; return true;
                    case 32: name = "Sichuan Huakun Zhenyu Intelligent Technology"; return true;
                    case 161: name = "Hunan Hongen Electronics Co Ltd"; return true;
                    case 162: name = "Shenzhen Youjing Microelectronics Technology"; return true;
                    case 35: name = "Shenzhen Coosure Electronics Co Ltd"; return true;
                    case 164: name = "Seavo Future Technology (Shenzhen) Co Ltd"; return true;
                    case 37: name = "ShenZhen Goodtimes Technology Co Ltd"; return true;
                    case 38: name = "Shanxi Bluestone Guangzhi Technology Co Ltd"; return true;
                    case 167: name = "Shenzhen Lianrunfeng Electronic Technology Co"; return true;
                    case 168: name = "Shenzhen Seapiy Technology Co Ltd"; return true;
                    case 41: name = "Aivres Systems Inc"; return true;
                    case 42: name = "Liveseek"; return true;
                    case 171: name = "Shenzhen KingSpec Electronics Technology"; return true;
                    case 44: name = "Shenzhen Qiben Electronics Co Ltd"; return true;
                    case 173: name = "Guangdong Shunwei Microelectronics Tech"; return true;
                    case 174: name = "Efficient Computer"; return true;
                    case 47: name = "Shenzhen Powerleader Storage Technology"; return true;
                    case 176: name = "Shenzhen Chuangzhan Semiconductor Co Ltd"; return true;
                    case 49: name = "Shenzhen Xbnow Technology Co Ltd"; return true;
                    case 50: name = "YCHIPWAY Semiconductor Technology"; return true;
                    case 179: name = "Shenzhen Yansen Industrial Storage Co Ltd"; return true;
                    case 52: name = "ARIA Sensing Srl"; return true;
                    case 181: name = "EverModule Technology Co Ltd"; return true;
                    case 182: name = "The AIO"; return true;
                    case 55: name = "INTEGER"; return true;
                    case 56: name = "Unisemi Power Inc"; return true;
                    case 185: name = "Shenzhen RongPei Technology Co Ltd"; return true;
                    case 186: name = "HKIC International Electronics Limited"; return true;
                    case 59: name = "Shenzhen DTX Space Technology Co Ltd"; return true;
                    case 188: name = "Ranxin Technology"; return true;
                    case 61: name = "Shenzhen Jinbei Technology Co Ltd"; return true;
                    case 62: name = "Kubb"; return true;
                    case 191: name = "Xenith (Shanghai) Technology Co Ltd"; return true;
                    case 64: name = "Dongguan Xincun Chengbang Technology"; return true;
                    case 193: name = "Shenzhen Zhuoyun Lianchuang Technology"; return true;
                    case 194: name = "CS Semiconductor Limited"; return true;
                    case 67: name = "Fuzhou Huijinshang Electronics Co Ltd"; return true;
                    case 196: name = "Shenzhen Hangchen Micro Technology Co"; return true;
                    case 69: name = "Shenzhen EMTEK Storage Technology Co"; return true;
                    case 70: name = "Wuhan Sifang Chuangxin Technology Co"; return true;
                    case 199: name = "Shenzhen Lightning Wings Technology Co"; return true;
                    case 200: name = "Shenzhendaqi Semiconductor Technology"; return true;
                    case 73: name = "Shenzhen Xinyu Technology Co Ltd"; return true;
                    case 74: name = "CellByte Technology Co Limited"; return true;
                    case 203: name = "Nanjing Junji Intelligent Technology Co Ltd"; return true;
                    case 76: name = "XCENA"; return true;
                    case 205: name = "Shenzhen Huahao Xin Technology Co"; return true;
                    case 206: name = "KORX"; return true;
                    case 79: name = "Beijing Huake Huihai Technology Co Ltd."; return true;
                    case 208: name = "Pigvision Microsystems"; return true;
                    case 81: name = "INPACK Technologies"; return true;
                    case 82: name = "Dongguan Hongmao Storage Technology"; return true;
                    case 211: name = "Amitai Group Limited"; return true;
                    case 84: name = "Shanghai Chuantai Electronic Technology"; return true;
                    case 213: name = "Shenzhen Xincun Technology Co Ltd"; return true;
                    case 214: name = "Hyphen Deux Company Limited"; return true;
                    case 87: name = "Shanghai Huahong ZealCore Electronics"; return true;
                    case 88: name = "Melexis Technologies NV"; return true;
                    case 217: name = "BBR"; return true;
                    case 218: name = "Shenzhen Mainstor Semiconductor"; return true;
                    case 91: name = "Xin Jiang JIU ZHOU XIAN DA Commercial"; return true;
                    case 220: name = "Shenzhen Huizhi Lutong Semiconductor"; return true;
                    case 93: name = "Qingdao Benyuan Microelectronics Co Ltd"; return true;
                    case 94: name = "Shanghai Puquan Electronic Technology Co"; return true;
                    case 223: name = "Shanghai RORKE Storage Technology Co"; return true;
                    case 224: name = "Xiamen SOPHGO Technologies Ltd"; return true;
                    case 97: name = "Shanghai Fast AI Data Chip Technology Co"; return true;
                    case 98: name = "Shenzhen Xunlian Semi Co Ltd"; return true;
                    case 227: name = "Venuchip Technology Co Ltd"; return true;
                    case 100: name = "Shenzhen Juding Storage Technology Co"; return true;
                    case 229: name = "Shenzhen RVsilicon Technology Ltd"; return true;
                    case 230: name = "Geruishi Technology Co Limited"; return true;
                    case 103: name = "Shenzhen Xinweiling Electronics Co Ltd"; return true;
                    case 104: name = "Zhaochu Semiconductor (Shenzhen) Co"; return true;
                    case 233: name = "Nsing Technologies Inc"; return true;
                    case 234: name = "Communication Technology Ltd"; return true;
                    case 107: name = "Shenzhen Huachao Electronics Co Ltd"; return true;
                    case 236: name = "Shenzhen JIN YU Semiconductor Co Ltd"; return true;
                    case 109: name = "Shenzhen Huanyin Technology Co Ltd"; return true;
                    case 110: name = "Futurepath Technology (Shenzhen) Co Ltd"; return true;
                    case 239: name = "Enermade"; return true;
                    case 112: name = "Shanghai Timar Integrated Circuit Co Ltd"; return true;
                    case 241: name = "Neo Density Limited"; return true;
                    case 242: name = "Audinate Holdings Pty Ltd"; return true;
                    case 115: name = "Beijing Hecun Information Technology Co"; return true;
                    case 244: name = "Crache Digital International Limited"; return true;
                    case 117: name = "Suiling (Shenzhen) Intelligent Technology Co"; return true;
                    case 118: name = "Red Semiconductor International Ltd"; return true;
                    case 247: name = "Shanghai Saikechi Electronics Co Ltd"; return true;
                    case 248: name = "Aheesa Digital Innovations Private Limited"; return true;
                    case 121: name = "Shanghai InfoTM Micro-Electronics Co"; return true;
                    case 122: name = "Shen Zhen Xin Xi Hao Lin Electronics"; return true;
                    case 251: name = "Arvern Silicon"; return true;
                    case 124: name = "MicroSA"; return true;
                    case 253: name = "Mykybor Electronics Co Limited"; return true;
                    // Highest named code of bank 18. As in every complete bank, 127 and 255 have
                    // no label and return false.
                    case 254: name = "Realtek Semiconductor Corporation"; return true;
                }
                // Ends bank 18; a miss continues to the fallback.
                break;
            // Bank 19 covers only part of the byte range. Its 38 named sections cover
            // low-seven-bit values 1 to 38, and its 34 bare labels are the even-count partners for
            // values 3 to 36. Codes 0, 39 to 130 and 165 to 255 match nothing here and return
            // false.
            case 19:
                // Trace: bank 19 with 38 (0b100110, three bits) returns true. Its partner 166,
                // with four bits, returns false because no label exists for it. Code 200 also
                // returns false here, though it is named in most other banks.
                switch (code)
                {
                    // The bare labels of bank 19 stop at 36 and 163. A new name for a value above
                    // those needs only a new section, unless that value already appears in this
                    // list.
                    case 3:
                    case 5:
                    case 6:
                    case 9:
                    case 10:
                    case 12:
                    case 15:
                    case 17:
                    case 18:
                    case 20:
                    case 23:
                    case 24:
                    case 27:
                    case 29:
                    case 30:
                    case 33:
                    case 34:
                    case 36:
                    case 132:
                    case 135:
                    case 136:
                    case 139:
                    case 141:
                    case 142:
                    case 144:
                    case 147:
                    case 149:
                    case 150:
                    case 153:
                    case 154:
                    case 156:
                    case 159:
                    case 160:
                    case 163:
                        // Exit for bank 19's bare codes.
                        break;
                    // Named codes of bank 19 follow the same low-seven-bit order as the complete
                    // banks and stop after low value 38.
                    case 1: name = "SiliconGo Microelectronics Co Ltd SiliconGo"; return true;
                    case 2: name = "EXRAM"; return true;
                    case 131: name = "Brillian Network & Automation Integrated"; return true;
                    case 4: name = "Shenzhen Lingdechuang Technology Co Ltd"; return true;
                    case 133: name = "UpscalAi"; return true;
                    case 134: name = "Celero Communications Inc"; return true;
                    case 7: name = "Umido Technology Co Ltd"; return true;
                    case 8: name = "Beijing Shi-Xun Electronic Technology Co Ltd"; return true;
                    case 137: name = "coolpad"; return true;
                    case 138: name = "Shenzhen Hemingshixian Co Ltd."; return true;
                    case 11: name = "Foxin"; return true;
                    case 140: name = "Shen Zhen Tencen Technology Co Ltd"; return true;
                    case 13: name = "Calterah Semiconductor Technology"; return true;
                    case 14: name = "Shenzhen Fushidun Industrial Co Ltd"; return true;
                    case 143: name = "Shenzhen Annyteck Storage Co Ltd"; return true;
                    case 16: name = "Xinzexin Holding Co Ltd"; return true;
                    case 145: name = "tinyGO"; return true;
                    case 146: name = "Alson Technology Limited"; return true;
                    case 19: name = "XYXTEM"; return true;
                    case 148: name = "Mosaic SoC"; return true;
                    case 21: name = "Micro Computer (HK) Tech Limited"; return true;
                    case 22: name = "Positron AI Inc"; return true;
                    case 151: name = "Jogeek Technology Limited"; return true;
                    case 152: name = "Hunan Jiuren Intelligent Manufacturing"; return true;
                    case 25: name = "Shenzhen Mensata Cloud AI Technology Co"; return true;
                    case 26: name = "Weisulang Technology (Shanghai) Co Ltd"; return true;
                    case 155: name = "Junhangkegong Semiconductor (Shenzhen)"; return true;
                    case 28: name = "Shenzhen ShengQi Technology Co Ltd"; return true;
                    case 157: name = "Egis Technology Inc"; return true;
                    case 158: name = "Nanjing Terra Tech Trade Export Import Co"; return true;
                    case 31: name = "Shenzhen EAGET Industry Co Ltd"; return true;
                    case 32: name = "Ibase Technology Inc"; return true;
                    case 161: name = "Shenzhen Huazi Supercomputing Technology Co"; return true;
                    case 162: name = "Tokyo Artisan Intelligence"; return true;
                    case 35: name = "Kiwimoore (Quzhou) Semiconductor Co Ltd"; return true;
                    case 164: name = "Inspire Semiconductor"; return true;
                    case 37: name = "Shenzhen Sumem Semiconductor Company"; return true;
                    // Last label of the last bank. No bank 20 section follows, so any bank above
                    // 19 takes the fallback.
                    case 38: name = "Maiwei Technology Co Ltd"; return true;
                }
                // Ends bank 19 and the last section of the outer switch. Control reaches the
                // fallback from here or directly from the outer switch when the bank matched no
                // case.
                break;
        }

        // This is the only place name gets a value on a miss. It is reached after an unknown bank,
        // a bare label or a code with no label. Using string.Empty rather than null lets callers
        // use name directly, for example in formatting, even when false is returned; callers
        // should test the bool to tell a hit from a miss.
        name = string.Empty;
        // The only false return in the method. Trace: bank 0 with any code, bank 7 with code 211
        // and bank 1 with code 3 all end on this line.
        return false;
    }
}
