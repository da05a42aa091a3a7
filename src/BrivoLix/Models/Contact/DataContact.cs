/*
 * A flat contact record in which every field is a nullable string except datecreated. Dates, codes
 * and numbers therefore arrive as text, and any conversion is left to the code that reads them.
 */
using BrivoLix.Models.Core;

namespace BrivoLix.Models.Contact
{
    /// <summary>
    /// A serializer matching by name expects source keys with these exact spellings, underscores
    /// and c_ prefixes included.
    /// </summary>
    public class DataContact
    {
        public string? c_nddcccd { get; set; }
        public string? c_phone3 { get; set; }
        public string? c_noicapcmnd { get; set; }
        public string? c_diachi { get; set; }
        public string? c_ngaycap { get; set; }
        public string? c_rmemail { get; set; }
        public string? c_nddten { get; set; }
        public string? c_ngdcccd { get; set; }
        public string? c_phankhuckhach { get; set; }
        public string? c_hubten { get; set; }
        public string? c_nddhc { get; set; }
        public string? c_stk { get; set; }
        public string? c_hubphone { get; set; }
        /// <summary>
        /// timestamp, version and id are strings too, so comparing or ordering them is text-based:
        /// "10" sorts before "9".
        /// </summary>
        public string? timestamp { get; set; }
        public string? c_type_created { get; set; }
        public string? c_tennganhang { get; set; }
        public string? id { get; set; }
        public string? c_uqngayhethieuluc { get; set; }
        /// <summary>
        /// datemodified is text while datecreated is a DateTime, so the two cannot be compared
        /// directly without parsing.
        /// </summary>
        public string? datemodified { get; set; }
        public string? c_ngaysinh { get; set; }
        public string? c_tenvt { get; set; }
        public string? c_rmdiachi { get; set; }
        public string? c_hoten { get; set; }
        public string? c_cnten { get; set; }
        public string? c_cif { get; set; }
        public string? c_stkck { get; set; }
        public string? c_tenkhgoiden { get; set; }
        public string? c_tennguoithuhuong { get; set; }
        public string? c_individual { get; set; }
        public string? c_tinhtranghonnhan { get; set; }
        public string? c_cndiachi { get; set; }
        public string? version { get; set; }
        public string? modifiedbyname { get; set; }
        public string? c_ngdhc { get; set; }
        public string? c_chucvukhgoiden { get; set; }
        public string? c_stt { get; set; }
        public string? c_sothe { get; set; }
        public string? c_hubdiachi { get; set; }
        public string? c_rmten { get; set; }
        public string? c_rmphone { get; set; }
        public string? c_nghenghiep { get; set; }
        public string? c_accck { get; set; }
        public string? c_masothue { get; set; }
        public string? c_uqhoten { get; set; }
        public string? c_tendn { get; set; }
        public string? c_phanhang { get; set; }
        public string? c_ticket { get; set; }
        public string? c_nddchucvu { get; set; }
        public string? c_phoneini { get; set; }
        public string? c_ngaythanhlap { get; set; }
        public string? c_cnphone { get; set; }
        public string? c_ngaytaohoso { get; set; }
        public string? c_sanphamgd { get; set; }
        public string? c_uqcmnd { get; set; }
        public string? c_phone_processing { get; set; }
        public string? c_rmcode { get; set; }
        public string? c_gioitinh { get; set; }
        public string? c_uqngayhieuluc { get; set; }
        public string? c_sotknganhang { get; set; }
        public string? createdbyname { get; set; }
        public string? c_nganhangchuyendoanh { get; set; }
        public string? modifiedby { get; set; }
        public string? c_field26 { get; set; }
        public string? c_field23 { get; set; }
        public string? c_cmnd { get; set; }
        public string? c_phone4 { get; set; }
        public string? c_phonein { get; set; }
        public string? c_ngdchucvu { get; set; }
        public string? c_phone2 { get; set; }
        public string? c_ngdten { get; set; }
        public string? createdby { get; set; }
        public string? c_phamviuyquyen { get; set; }
        public string? c_ghichu { get; set; }
        public string? c_phone5 { get; set; }
        /// <summary>
        /// The only non-nullable field: when no value is assigned it stays DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime datecreated { get; set; }
        public string? c_email { get; set; }
        /// <summary>
        /// c_phone sits beside c_phone2 to c_phone5, c_phonein, c_phoneini, c_phone_processing and
        /// c_phone_all. Each is a separate property, and nothing here keeps them in step.
        /// </summary>
        public string? c_phone { get; set; }
        public string? c_tendneng { get; set; }
        /// <summary>
        /// Likewise c_masothue_all is stored apart from c_masothue, with no link between them in
        /// this class.
        /// </summary>
        public string? c_masothue_all { get; set; }
        public string? c_phone_all { get; set; }

    }
}
