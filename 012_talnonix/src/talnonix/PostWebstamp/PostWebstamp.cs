using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace talnonix.PostWebstamp {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum get_info_journal_request_output {
        xml,
        url,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum get_info_journal_request_source {
        gui,
        webservice,
        all,
        business,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum get_product_lists_request_customer_type {
        pk,
        gk,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum get_products_request_customer_type {
        pk,
        gk,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum order_request_file_type {
        pdf,
        bmp,
        gif,
        png,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum order_request_print_zone {
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum register_user_request_alt_language {
        de,
        fr,
        it,
        en,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum register_user_request_language {
        de,
        fr,
        it,
        en,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum register_user_request_title {
        mister,
        miss,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_address_pobox_lang {
        [System.Xml.Serialization.XmlEnumAttribute("")]
        Item,
        de,
        fr,
        it,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_cash_on_delivery_transaction_type {
        post_bank,
        esr,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_identification_encryption_type {
        [System.Xml.Serialization.XmlEnumAttribute("")]
        Item,
        md5,
        sha1,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_identification_language {
        de,
        fr,
        it,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_product_list_customer_type {
        pk,
        gk,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/", ConfigurationName="PostWebstamp.wsws_soap_api_v3Port")]
    public interface wsws_soap_api_v3Port {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_categories", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_categoriesResponse get_categories(get_categoriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_products", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_productsResponse get_products(get_productsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_media_types", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_media_typesResponse get_media_types(get_media_typesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_medias", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_mediasResponse get_medias(get_mediasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_zones", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_zonesResponse get_zones(get_zonesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_countries", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_countriesResponse get_countries(get_countriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_pickup_places", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_pickup_placesResponse get_pickup_places(get_pickup_placesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_pickup_sizes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_pickup_sizesResponse get_pickup_sizes(get_pickup_sizesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_pickup_dates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_pickup_datesResponse get_pickup_dates(get_pickup_datesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_product_lists", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_product_listsResponse get_product_lists(get_product_listsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#register_user", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        register_userResponse register_user(register_userRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#new_order_preview", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        new_order_previewResponse new_order_preview(new_order_previewRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#new_order", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        new_orderResponse new_order(new_orderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#copy_order_by_id_preview", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        copy_order_by_id_previewResponse copy_order_by_id_preview(copy_order_by_id_previewRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#copy_order_by_id", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        copy_order_by_idResponse copy_order_by_id(copy_order_by_idRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#previous_order", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        previous_orderResponse previous_order(previous_orderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_queue", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_queueResponse get_queue(get_queueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_info_journal", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_info_journalResponse get_info_journal(get_info_journalRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_info_receipt", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_info_receiptResponse get_info_receipt(get_info_receiptRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_info_delivery_receipt", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_info_delivery_receiptResponse get_info_delivery_receipt(get_info_delivery_receiptRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_info_billing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_info_billingResponse get_info_billing(get_info_billingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://ws.sso.post.ch/business/soap_v3/literal/user/#get_licenses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        get_licensesResponse get_licenses(get_licensesRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://ws.sso.post.ch/business/soap_v3/literal/user/")]
    public enum wsws_stamp_compression {
        [System.Xml.Serialization.XmlEnumAttribute("")]
        Item,
        gzip,
    }
}
